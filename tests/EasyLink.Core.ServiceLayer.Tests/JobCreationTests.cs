/*
 * Tests CreatorTS, which reads the job templates due for a period, posts one job per contractor
 * visit to the EasyLinkServicesStandIn server, and writes the returned job IDs back onto the
 * templates. Each test gets fresh databases seeded in the constructor: two periods, two vendors,
 * client 2721's templates at locations 100 and 101, and one client 10 template that no job is
 * expected for. CreatorTS is built either from the three connection strings or from explicit
 * services that share one CoreUnitOfWork. Results are checked on the server's Jobs dictionary and
 * by reading the templates again, and the period and job-ID services are also called directly.
 */
using EasyLink.Client.DomainModel;
using EasyLink.Core.Contracts.Request;
using EasyLink.Core.DomainModel;
using EasyLink.Core.Repositories;
using EasyLink.Core.ServiceLayer.Entities;
using EasyLink.Core.ServiceLayer.Tasks.JobTemplate;
using EasyLink.Core.ServiceLayer.UtilityServices;
using EasyLink.Enum;
using Microsoft.EntityFrameworkCore;
using Xunit;
using JobTemplate = EasyLink.Core.DomainModel.JobTemplate;

namespace EasyLink.Core.ServiceLayer.Tests
{
    public class JobCreationTests : IDisposable
    {
        /// <summary>
        /// A new Databases is created for every test instance and disposed in Dispose, so each test
        /// starts from the seed below.
        /// </summary>
        readonly Databases db = new Databases();
        /// <summary>
        /// The user ID and token match the User and UserToken rows seeded below; the batch calls
        /// use this as their auth request.
        /// </summary>
        readonly TokenModel request = new TokenModel { UserId = 4, Token = "token-of-ann", ApplicationID = 1 };

        public JobCreationTests()
        {
            // The location 101 template has contractors for both visits, so it should give two
            // jobs.
            db.AddCore(new User { ID = 4 }, new UserToken { UserId = 4, Token = "token-of-ann" },
                new JobTemplatePeriod { ID = 5, Description = "Apr 2027", RunDate = new DateTime(2027, 4, 1), EndDate = new DateTime(2027, 6, 30) },
                new JobTemplatePeriod { ID = 6, Description = "Mar 2027", RunDate = new DateTime(2027, 3, 1), EndDate = new DateTime(2027, 3, 31) },
                new Vendor { ID = 1, Name = "Green Co" }, new Vendor { ID = 2, Name = "Blue Co" },
                new JobTemplate { ClientCompanyId = 2721, PeriodId = 5, LocationId = 100, JobTypeId = 1, SeasonId = (int)Season.Summer, ContractorIdVisit1 = 1, DateOfVisit1 = new DateTime(2027, 4, 10) },
                new JobTemplate { ClientCompanyId = 2721, PeriodId = 5, LocationId = 101, JobTypeId = 2, SeasonId = (int)Season.WinterAndSummer, ContractorIdVisit1 = 1, ContractorIdVisit2 = 2 },
                new JobTemplate { ClientCompanyId = 10, PeriodId = 5, LocationId = 100, JobTypeId = 1, SeasonId = (int)Season.Summer, ContractorIdVisit1 = 1 });
            // Location 101 is seeded without a Phone, which the first test relies on.
            db.AddClient(new ClientCompanyLocation { ID = 100, CentreCode = "C100", Phone = "0299990000" }, new ClientCompanyLocation { ID = 101, CentreCode = "C101" });
        }

        public void Dispose() => db.Dispose();

        /// <summary>
        /// "2027-04-01" is period 5's RunDate, so this creator works on the April period, as the
        /// period test shows.
        /// </summary>
        CreatorTS creator(string url) => new CreatorTS(db.Core, db.Client, db.Doc, "2027-04-01", url, 50);

        List<JobTemplate> templates() => db.InCore(x => x.Set<JobTemplate>().Where(t => t.ClientCompanyId == 2721).OrderBy(t => t.ID).ToList());

        /// <summary>
        /// Builds the same CreatorTS from explicit services whose core repositories all go through
        /// the given CoreUnitOfWork, with the same date string and the same 50 as creator().
        /// </summary>
        CreatorTS injectedCreator(string url, CoreUnitOfWork core)
        {
            var client = new EasyLink.Client.Repositories.ClientUnitOfWork(db.Client);
            var jtES = new JobTemplateES(new Repository<JobTemplate>(core));
            return new CreatorTS(null, null, null, null,
                new EasyLink.Client.Repositories.CQRS.Reader<ClientCompanyLocation>(new EasyLink.Client.Repositories.Repository<ClientCompanyLocation>(client)),
                jtES, new JobTemplateBatcherUS(jtES), new JobTemplatePeriodUS(new JobTemplatePeriodES(new Repository<JobTemplatePeriod>(core)), "2027-04-01"),
                new AuthorizationUS(db.Core), null, new JobTemplateUS(jtES), url, 50, core);
        }

        [Fact]
        public async Task CreateBatch_creates_a_job_per_visit_and_writes_the_ids_back()
        {
            await using var standIn = await StandIn.Start();
            using var core = new CoreUnitOfWork(db.Core);

            var result = (await injectedCreator(standIn.Url, core).CreateBatch(request)).Return;
            Assert.True(result.Status);
            // One job for location 100's single visit and two for location 101's visits; the
            // client 10 template at location 100 gets none.
            Assert.Equal(new[] { "G8C1000000501", "G8C1010000501", "G8C1010000502" }, standIn.Server.Jobs.Values.Select(x => (string)x["Job_No"]).OrderBy(x => x));
            var written = templates();
            var jobs = standIn.Server.Jobs;
            // JobCreatedID1 and JobCreatedID2 hold the server's job keys, and location 101's
            // second visit maps to the number ending in 02.
            Assert.Equal("G8C1000000501", (string)jobs[written[0].JobCreatedID1.Value]["Job_No"]);
            Assert.Equal("G8C1010000502", (string)jobs[written[1].JobCreatedID2.Value]["Job_No"]);
            // Location 101 has no Phone, so its job is sent with "Unknown".
            Assert.Equal("Unknown", (string)jobs[written[1].JobCreatedID1.Value]["SiteContactPhone"]);

            // A second run through the connection-string constructor still succeeds, and the job
            // count stays at three, so no job is posted again.
            Assert.True((await creator(standIn.Url).CreateBatch(request)).Return.Status);
            Assert.Equal(3, standIn.Server.Jobs.Count);
        }

        [Fact]
        public async Task CreateBatch_reports_a_refused_batch_a_missing_location_and_unsaved_job_ids()
        {
            await using var standIn = await StandIn.Start();
            // Turning foreign keys off on this connection lets ContractorIdVisit1 be saved as 0,
            // which matches no Vendor row.
            using (var uow = new CoreUnitOfWork(db.Core + ";Foreign Keys=False"))
            {
                uow.Set<JobTemplate>().Where(x => x.LocationId == 100).ToList().ForEach(x => x.ContractorIdVisit1 = 0);
                uow.SaveChanges();
            }
            // A visit with no vendor makes the whole batch be refused before any job is posted.
            var refused = (await creator(standIn.Url).CreateBatch(request)).Return;
            Assert.False(refused.Status);
            Assert.Contains("has no vendor", refused.ErrorMessages["AddBatch"]);
            Assert.Empty(standIn.Server.Jobs);

            // Restores contractor 1, then adds a template at location 999, which does not exist in
            // the client database.
            db.InCore(x => x.Set<JobTemplate>().Where(t => t.ContractorIdVisit1 == 0).ExecuteUpdate(s => s.SetProperty(t => t.ContractorIdVisit1, 1)));
            db.AddCore(new JobTemplate { ClientCompanyId = 2721, PeriodId = 5, LocationId = 999, JobTypeId = 1, SeasonId = 1, ContractorIdVisit1 = 1 });
            var missing = (await creator(standIn.Url).CreateBatch(request)).Return;
            Assert.False(missing.Status);
            // The missing location gives exactly one error, yet the other templates' jobs are
            // posted and their IDs saved.
            Assert.Equal("CreatorTS, getBatchRequestModel, location null", missing.ErrorMessages.Values.Single());
            Assert.Equal(3, standIn.Server.Jobs.Count);
            Assert.All(templates().Where(t => t.LocationId != 999), t => Assert.NotNull(t.JobCreatedID1));

            db.AddCore(new JobTemplate { ClientCompanyId = 2721, PeriodId = 5, LocationId = 100, JobTypeId = 1, SeasonId = 1, ContractorIdVisit1 = 1 });
            // This SQLite trigger aborts every UPDATE on JobTemplate, so writing job IDs back
            // fails and is reported under "Job Save Error".
            db.InCore(x => x.Database.ExecuteSqlRaw("CREATE TRIGGER no_job_ids BEFORE UPDATE ON JobTemplate BEGIN SELECT RAISE(ABORT, 'read only'); END"));
            var unsaved = (await creator(standIn.Url).CreateBatch(request)).Return;
            Assert.False(unsaved.Status);
            Assert.Contains("Job Save Error", unsaved.ErrorMessages.Keys);
        }

        [Fact]
        public void Period_queries_pick_periods_due_and_periods_running()
        {
            db.AddCore(new JobTemplatePeriod { ID = 7, RunDate = DateTime.Today, EndDate = DateTime.Today.AddDays(30) });
            using var uow = new CoreUnitOfWork(db.Core);
            var es = new JobTemplatePeriodES(new Repository<JobTemplatePeriod>(uow));

            // Period 5's RunDate is 2027-04-01, so it is due on that date; period 7 runs today and
            // is not picked.
            Assert.Equal(new[] { 5 }, new JobTemplatePeriodUS(es, "2027-04-01").getPeriodsToProcess().periods);
            // Running periods are those past their RunDate up to and including EndDate: at 04-01
            // none qualify (period 5 starts that day, period 6 ended 03-31), 03-15 gives 6, 06-30
            // still gives 5, and 07-01 gives none.
            Assert.Empty(new JobTemplatePeriodUS(es, "2027-04-01").getPeriodsToProcessPostRunDate().periods);
            Assert.Equal(new[] { 6 }, new JobTemplatePeriodUS(es, "2027-03-15").getPeriodsToProcessPostRunDate().periods);
            Assert.Equal(new[] { 5 }, new JobTemplatePeriodUS(es, "2027-06-30").getPeriodsToProcessPostRunDate().periods);
            Assert.Empty(new JobTemplatePeriodUS(es, "2027-07-01").getPeriodsToProcessPostRunDate().periods);
            // An empty date string falls back to today, which picks period 7.
            Assert.Equal(new[] { 7 }, new JobTemplatePeriodUS(es, "").getPeriodsToProcess().periods);
        }

        [Fact]
        public void updateJobData_writes_the_job_id_on_its_visit()
        {
            using var uow = new CoreUnitOfWork(db.Core);
            var us = new JobTemplateUS(new JobTemplateES(new Repository<JobTemplate>(uow)));
            // templates() orders by ID, so index 1 is the location 101 template.
            int id = templates()[1].ID;

            // sequenceID 2 writes jobID into JobCreatedID2; an unknown templateID returns false.
            Assert.True(us.updateJobData(new EasyLink.Core.DTO.JobTemplate.JobTemplateCreateResultItem { templateID = id, sequenceID = 2, jobID = 77 }, DateTime.Now));
            Assert.False(us.updateJobData(new EasyLink.Core.DTO.JobTemplate.JobTemplateCreateResultItem { templateID = 999, sequenceID = 1, jobID = 78 }, DateTime.Now));
            // The commit is needed because templates() reads on its own context; JobCreatedID1
            // stays null.
            uow.Commit();
            Assert.Equal((null, 77), (templates()[1].JobCreatedID1, templates()[1].JobCreatedID2));
        }
    }
}
