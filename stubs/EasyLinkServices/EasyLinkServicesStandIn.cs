// Stand-in for two servers that can't be had here: the SWMS controller of the EasyBuild web
// service (safety statement headers by job type and templates by hazard, served from the JSON data
// file named by --swmsData, swms.json by default) and the internal services' HomeSchedule/AddBatch,
// which creates a job for each scheduled job it is sent and numbers the jobs itself.
using System.Collections.Concurrent;
using System.Text.Json.Nodes;

namespace EasyLinkServices
{
    public class EasyLinkServicesStandIn
    {
        public WebApplication App { get; }
        /// <summary>
        /// The jobs created so far, by job id.
        /// </summary>
        public ConcurrentDictionary<int, JsonObject> Jobs { get; } = new ConcurrentDictionary<int, JsonObject>();
        private int _lastJobId = 1000;

        public EasyLinkServicesStandIn(string[] args)
        {
            App = WebApplication.CreateBuilder(args).Build();
            string dataFile = App.Configuration["swmsData"] ?? Path.Combine(AppContext.BaseDirectory, "swms.json");
            var data = JsonNode.Parse(File.ReadAllText(dataFile));

            App.MapPost("/api/SWMS/GetSWMSHeaderByHazardJobType", (JsonObject request) => new
            {
                SWMSHeaders = data["headers"].AsArray().Where(x => (int)x["JobTypeID"] == (int)request["JobTypeId"]).Select(x => x.DeepClone())
            });
            App.MapPost("/api/SWMS/GetSWMSTemplateByHazardID", (JsonObject request) => new
            {
                TemplateDetails = data["templates"].AsArray().Where(x => (int)x["HazardID"] == (int)request["HazardId"]).Select(x => x.DeepClone())
            });
            App.MapPost("/api/HomeSchedule/AddBatch", (JsonObject batch) => AddBatch(batch));
        }

        /// <summary>
        /// A job that already has an id is not created again; a batch holding a job with no vendor
        /// is refused whole.
        /// </summary>
        private IResult AddBatch(JsonObject batch)
        {
            var jobs = batch["jobs"].AsArray().Select(x => x.AsObject()).ToList();
            var noVendor = jobs.FirstOrDefault(x => (int)x["vendorCompanyId"] <= 0);
            if (noVendor != null)
            {
                return Results.BadRequest(new
                {
                    Status = false,
                    ErrorMessages = new Dictionary<string, string> { { "AddBatch", "Job " + noVendor["Job_No"] + " has no vendor" } }
                });
            }
            var items = new List<object>();
            foreach (var job in jobs)
            {
                int jobId = (int?)job["jobID"] ?? Interlocked.Increment(ref _lastJobId);
                Jobs.TryAdd(jobId, (JsonObject)job.DeepClone());
                items.Add(new { templateID = (int)job["templateID"], sequenceID = (int)job["sequenceID"], jobID = jobId });
            }
            return Results.Ok(new
            {
                Status = true,
                ErrorMessages = new Dictionary<string, string>(),
                ReturnObjects = new Dictionary<string, object> { { "JobTemplateCreateResult", new { resultItems = items } } }
            });
        }
    }
}
