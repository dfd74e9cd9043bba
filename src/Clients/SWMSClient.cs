/*
 * Calls two actions of a SWMS web-service controller. EasyBuildHelper copies a (user id, token)
 * pair into a request object, and SWMSClient hands that request and an action name to
 * BaseClient.PostAsync. PostAsync builds the URL from the settings' host and controller name,
 * posts the request as JSON and deserializes the answer into the response type. All clients share
 * one static HttpClient, and a non-success status throws instead of returning a response.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using EasyLink.Clients.Base;
using EasyLink.Clients.Contracts;
using EasyLinkGlobals;
using Newtonsoft.Json;

namespace EasyLink.Clients.Base
{
    /// <summary>
    /// Posts JSON requests to a controller of an EasyBuild web service and reads back JSON.
    /// </summary>
    public abstract class BaseClient
    {
        /// <summary>
        /// One HttpClient is shared by every subclass and instance, so all calls reuse its
        /// connections; anything that varies per call goes in the URL or body, not on the client.
        /// </summary>
        private static readonly HttpClient _http = new HttpClient();
        /// <summary>
        /// The settings object is kept by reference, so changes made to it after construction show
        /// up in later calls.
        /// </summary>
        private settings _settings;

        public class settings
        {
            public string ServiceHost { get; set; }
            public string ControllerName { get; set; }
            public WebServiceUser currentUserBase { get; set; }
        }

        protected BaseClient(settings settings)
        {
            _settings = settings;
        }

        protected async Task<TResponse> PostAsync<TResponse>(string action, object request)
        {
            // Example: ServiceHost "svc/" with ControllerName "SWMS" and action
            // "GetSWMSTemplateByHazardID" gives "svc/api/SWMS/GetSWMSTemplateByHazardID"; TrimEnd
            // keeps a trailing slash on the host from doubling.
            string url = _settings.ServiceHost.TrimEnd('/') + "/api/" + _settings.ControllerName + "/" + action;
            var content = new StringContent(JsonConvert.SerializeObject(request), Encoding.UTF8, "application/json");
            using (var response = await _http.PostAsync(url, content).ConfigureAwait(false))
            {
                // A non-success status throws HttpRequestException here, so callers get an
                // exception rather than a deserialized error body.
                response.EnsureSuccessStatusCode();
                // A body of the JSON literal null deserializes to a null response.
                return JsonConvert.DeserializeObject<TResponse>(await response.Content.ReadAsStringAsync().ConfigureAwait(false));
            }
        }
    }

    /// <summary>
    /// The user a web service call is made for.
    /// </summary>
    public class WebServiceUser
    {
    }
}

namespace EasyLink.Clients.Contracts
{
    public class SWMSJobTypeRequest
    {
        public int UserId { get; set; }
        public string Token { get; set; }
        public int JobId { get; set; }
        public int JobTypeId { get; set; }
    }

    public class SWMSHazardRequest
    {
        public int UserId { get; set; }
        public string Token { get; set; }
        public int HazardId { get; set; }
    }

    public class HeaderDetail
    {
        public int? HazardID { get; set; }
        public string Hazard { get; set; }
        public int TemplateHeaderID { get; set; }
        public int? GroupID { get; set; }
    }

    public class TemplateDetail
    {
        public int? HazardID { get; set; }
        public int TemplateHeaderID { get; set; }
        public int TemplateDetailID { get; set; }
        public string JobStep { get; set; }
        public string PotentialHazard { get; set; }
        public string Controls { get; set; }
    }

    public class SWMSHeaderResponse
    {
        /// <summary>
        /// SWMSHeaders starts as an empty list, so an answer whose JSON omits it still gives an
        /// empty list; TemplateDetails below has no initializer and stays null in that case.
        /// </summary>
        public List<HeaderDetail> SWMSHeaders { get; set; } = new List<HeaderDetail>();
    }

    public class SWMSTemplateResponse
    {
        public List<TemplateDetail> TemplateDetails { get; set; }
    }
}

namespace EasyLink.Clients
{
    /// <summary>
    /// The SWMS controller of the EasyBuild web service.
    /// </summary>
    public class SWMSClient : BaseClient
    {
        public SWMSClient(settings settings) : base(settings)
        {
        }

        public Task<SWMSHeaderResponse> GetSWMSHeaderByHazardJobTypeAsync(SWMSJobTypeRequest request)
        {
            // The action name becomes the last URL segment and must match the action's name on the
            // service.
            return PostAsync<SWMSHeaderResponse>("GetSWMSHeaderByHazardJobType", request);
        }

        public Task<SWMSTemplateResponse> GetSWMSTemplateByHazardIDAsync(SWMSHazardRequest request)
        {
            return PostAsync<SWMSTemplateResponse>("GetSWMSTemplateByHazardID", request);
        }
    }
}

namespace EasyLink.Clients.Helpers
{
    /// <summary>
    /// Builds the SWMS requests from the auth pair (user id, token).
    /// </summary>
    public class EasyBuildHelper
    {
        public SWMSJobTypeRequest buildSWMSJobTypeRequest(EasyLinkKVP<int, string> auth, int jobId, int jobTypeId)
        {
            // auth.Key becomes UserId and auth.Value becomes Token; the ids are copied as given,
            // with no checks.
            return new SWMSJobTypeRequest { UserId = auth.Key, Token = auth.Value, JobId = jobId, JobTypeId = jobTypeId };
        }

        public SWMSHazardRequest buildSWMSHazListRequest(EasyLinkKVP<int, string> auth, int hazardId)
        {
            return new SWMSHazardRequest { UserId = auth.Key, Token = auth.Value, HazardId = hazardId };
        }
    }
}
