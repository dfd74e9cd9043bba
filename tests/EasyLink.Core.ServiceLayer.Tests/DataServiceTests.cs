/*
 * Runs the service layer's mapping, lookup, logging, markup, GST and entity services against
 * SQLite databases that Databases creates afresh for each test. Each test seeds rows with AddCore
 * or AddClient, builds a service from connection strings or from a repository or reader over its
 * own unit of work, and checks what comes back. Several tests change a stored row with
 * ExecuteUpdate and call again, showing that the service rereads the row rather than keeping the
 * first value. Tests that call Configure do so before building a service or factory with no
 * connection string.
 */
using EasyLink.Client.DomainModel;
using EasyLink.Core.Contracts.Request;
using EasyLink.Core.DomainModel;
using EasyLink.Core.Repositories;
using EasyLink.Core.Repositories.CQRS;
using EasyLink.Core.ServiceLayer.Client;
using EasyLink.Core.ServiceLayer.Contractor;
using EasyLink.Core.ServiceLayer.Entities;
using EasyLink.Core.ServiceLayer.Factory;
using EasyLink.Core.ServiceLayer.Interfaces;
using EasyLink.Core.ServiceLayer.Job;
using EasyLink.Core.ServiceLayer.Quote;
using EasyLink.Core.ServiceLayer.Services;
using EasyLink.Core.ServiceLayer.UtilityServices;
using Microsoft.EntityFrameworkCore;
using Xunit;
using Status = EasyLink.Enum.JobTemplateDownloadStatus;

namespace EasyLink.Core.ServiceLayer.Tests
{
    public class DataServiceTests
    {
        [Fact]
        public void ClientCompanyMappingService_maps_only_for_CHR_users_unless_process_lookup()
        {
            using var db = new Databases();
            db.AddCore(new ClientCompanyAccessMap { PrimaryClientID = 5, AccessClientID = 7 }, new ClientCompanyAccessMap { PrimaryClientID = 5, AccessClientID = 7 },
                new ClientCompanyAccessMap { PrimaryClientID = 5, AccessClientID = 8 }, new ClientCompanyAccessMap { PrimaryClientID = 6, AccessClientID = 9 });
            var service = new ClientCompanyMappingService(db.Core);

            // The lowercase "chr" still maps. The repeated 5→7 row gives 7 only once, and primary
            // 6's row is left out. OrderBy makes the check independent of the service's order.
            Assert.Equal(new[] { 7, 8 }, service.getMappedClientCompanies(5, "chr").OrderBy(x => x));
            // "GHR" gives nothing even though rows exist for client 5.
            Assert.Empty(service.getMappedClientCompanies(5, "GHR"));
            // The process lookup takes no user type and returns the same mapped clients as a CHR
            // user gets.
            Assert.Equal(new[] { 7, 8 }, service.getMappedProcessClientCompanies(5).OrderBy(x => x));
        }

        [Fact]
        public void ContractorClientMappingService_maps_a_vendor_except_for_GHR_users()
        {
            using var db = new Databases();
            db.AddClient(new ContractorClientMapping { VendorID = 3, ClientCompanyID = 10 }, new ContractorClientMapping { VendorID = 3, ClientCompanyID = 10 },
                new ContractorClientMapping { VendorID = 3, ClientCompanyID = 11 }, new ContractorClientMapping { VendorID = 4, ClientCompanyID = 12 });
            var service = new ContractorClientMappingService(db.Client);

            // The repeated 3→10 row collapses to one entry, and vendor 4's row is ignored.
            Assert.Equal(new[] { 10, 11 }, service.getMappedClientCompanies(3, "CHR").OrderBy(x => x));
            // Lowercase "ghr" is refused like "GHR" in the other test, so the user-type check here
            // ignores case as well.
            Assert.Empty(service.getMappedClientCompanies(3, "ghr"));
        }

        [Fact]
        public void ContractorTS_maps_every_pair_on_the_first_run_and_only_new_pairs_later()
        {
            using var db = new Databases();
            db.AddCore(new JobViewReadOnly { VendorID = 1, ClientCompanyID = 10 }, new JobViewReadOnly { VendorID = 1, ClientCompanyID = 10 },
                new JobViewReadOnly { VendorID = 2, ClientCompanyID = 10 }, new JobViewReadOnly { VendorID = null, ClientCompanyID = 10 });

            // On the first run, the two 1→10 jobs give one pair and 2→10 gives another. The job
            // with no vendor gives none.
            Assert.True(new ContractorTS(db.Client, db.Core).setMappedClientCompanies().Status);
            // Only 3→11 is new here, because 2→10 was mapped by the first run.
            db.AddCore(new JobViewReadOnly { VendorID = 2, ClientCompanyID = 10 }, new JobViewReadOnly { VendorID = 3, ClientCompanyID = 11 });
            Assert.True(new ContractorTS(db.Client, db.Core).setMappedClientCompanies().Status);

            using var client = new EasyLink.Client.Repositories.ClientUnitOfWork(db.Client);
            var pairs = client.Set<ContractorClientMapping>().Select(x => new { x.VendorID, x.ClientCompanyID, x.Status }).ToList();
            // Three pairs in all (1→10, 2→10, 3→11), with no duplicates from either run.
            Assert.Equal(3, pairs.Count);
            // The new pair is stored with Status true.
            Assert.Contains(new { VendorID = 3, ClientCompanyID = 11, Status = true }, pairs);
        }

        [Fact]
        public void ContractorTS_later_run_looks_only_at_the_newest_3000_jobs()
        {
            using var db = new Databases();
            // This existing mapping makes the run below a later run rather than a first run.
            db.AddClient(new ContractorClientMapping { VendorID = 1, ClientCompanyID = 10 });
            // This job is inserted ahead of the 3000 below, so it is not among the newest 3000
            // jobs.
            db.AddCore(new JobViewReadOnly { VendorID = 9, ClientCompanyID = 99 });
            db.AddCore(Enumerable.Range(0, 3000).Select(x => (object)new JobViewReadOnly { VendorID = 1, ClientCompanyID = 10 }).ToArray());

            Assert.True(new ContractorTS(db.Client, db.Core).setMappedClientCompanies().Status);
            using var client = new EasyLink.Client.Repositories.ClientUnitOfWork(db.Client);
            // Only the seeded 1→10 row remains. The 3000 jobs repeat that pair, and the 9→99 job
            // is never looked at, so no row is added.
            Assert.Equal(1, client.Set<ContractorClientMapping>().Count());
        }

        [Fact]
        public void InternalCompanyService_overrides_listed_clients_once_the_date_has_passed()
        {
            using var db = new Databases();
            // Row 185 carries the override value 42 and a date one day in the past.
            db.AddCore(new Default { ID = 185, Dates = DateTime.Now.AddDays(-1), Number = 42 });
            var service = new InternalCompanyService(new InternalCompanyService.InternalCompanyServiceSettings { EasyLinkConnectionString = db.Core });

            // Client 2721 gets 42 in place of the value 1 that was passed in, while client 100
            // keeps 1.
            Assert.Equal(42, service.OverrideByClient(2721, 1));
            Assert.Equal(1, service.OverrideByClient(100, 1));
            // Moving row 185's date a day into the future switches the override off for the next
            // call on the same service instance.
            db.InCore(x => x.Set<Default>().Where(d => d.ID == 185).ExecuteUpdate(s => s.SetProperty(d => d.Dates, DateTime.Now.AddDays(1))));
            Assert.Equal(1, service.OverrideByClient(2721, 1));
        }

        [Fact]
        public void QuoteService_gives_row_187_to_listed_clients_and_111_to_others()
        {
            using var db = new Databases();
            db.AddCore(new Default { ID = 111, Text = "quotes@easylink" }, new Default { ID = 187, Text = "quotes@welrotia" });
            var service = new QuoteService(db.Core);
            // Client 1440 gets row 187's text; any other client, here 5, gets row 111's.
            Assert.Equal("quotes@welrotia", service.GetQuotesFromEmail(1440));
            Assert.Equal("quotes@easylink", service.GetQuotesFromEmail(5));
        }

        [Fact]
        public void JobTypeService_lists_the_two_fixed_job_types()
        {
            using var db = new Databases();
            db.AddCore(new MenuDALDEFENJobType { Code = "G8-GM", Description = "General maintenance" },
                new MenuDALDEFENJobType { Code = "G8-R&M", Description = "Repairs" }, new MenuDALDEFENJobType { Code = "OTHER", Description = "Other" });
            // Of the three seeded job types, only G8-GM and G8-R&M come back, and a null client is
            // accepted.
            var result = new JobTypeService(db.Core).GetByClient(null);
            Assert.Equal(new[] { "General maintenance", "Repairs" }, result.Return.Select(x => x.Description).OrderBy(x => x));
            using var uow = new CoreUnitOfWork(db.Core);
            // The constructors taking a repository or a reader give the same two job types as the
            // one taking a connection string.
            Assert.Equal(2, new JobTypeService(new Repository<MenuDALDEFENJobType>(uow)).GetByClient(null).Return.Count);
            Assert.Equal(2, new JobTypeService(new Reader<MenuDALDEFENJobType>(new Repository<MenuDALDEFENJobType>(uow))).GetByClient(null).Return.Count);
        }

        [Fact]
        public async Task LogService_writes_the_message_chain_from_every_entry_point()
        {
            using var db = new Databases();
            var service = new LogService(db.Core);
            var lp = new LogParams { Message = "plain", DALDEFENApplicationID = 8, UserID = 4 };
            // The expected text "outer inner" shows the chain joined outermost first with nothing
            // inserted between. The space comes from the outer message itself.
            var chain = new Exception("outer ", new Exception("inner"));

            service.directLog(lp);
            service.directLog(lp, chain);
            Assert.True((await service.LogAsync(lp)).Succeed);
            Assert.True((await service.LogAsync(lp, chain)).Succeed);
            service.Log(lp);
            service.Log(lp, chain);

            List<string> messages = null;
            // Polls up to 100 times, 50 ms apart (about five seconds), until all six rows are
            // stored. This lets entries from entry points that are not awaited arrive before
            // counting.
            for (int i = 0; i < 100 && (messages == null || messages.Count < 6); i++, await Task.Delay(50))
                messages = db.InCore(x => x.Set<DALDEFENErrorLog>().Select(e => e.ErrorMessage).ToList());
            // Each of the three entry points writes once without and once with the exception:
            // three plain rows and three chain rows.
            Assert.Equal(3, messages.Count(x => x == "plain"));
            Assert.Equal(3, messages.Count(x => x == "outer inner"));
        }

        [Fact]
        public void LogService_writes_the_logfailed_row_when_the_entry_cannot_be_saved()
        {
            using var db = new Databases();
            // The test relies on the 5000-character message to make the first save of this entry
            // fail.
            new LogService(db.Core).directLog(new LogParams { DALDEFENApplicationID = 8, UserID = 4, JobID = 5 }, new Exception(new string('x', 5000)));
            var row = db.InCore(x => x.Set<DALDEFENErrorLog>().Single());
            // The fallback row is prefixed "[logfailed] ", uses application id 1 instead of 8, and
            // drops the user id.
            Assert.StartsWith("[logfailed] ", row.ErrorMessage);
            Assert.Equal(1, row.DALDEFENApplicationID);
            Assert.Null(row.UserID);
        }

        [Fact]
        public void MarkupService_takes_the_client_rate_else_the_universal_rate()
        {
            using var db = new Databases();
            // Row 190 holds per-client rates as a JSON array; row 189 holds the rate used for
            // every other client.
            db.AddCore(new Default { ID = 190, Text = "[{\"client\":5,\"rate\":0.15}]" }, new Default { ID = 189, Number = 0.2m });
            var service = new MarkupService(db.Core);
            // Client 5 is listed in the JSON and gets 0.15. Client 6 is not listed and falls back
            // to 0.2.
            Assert.Equal(0.15m, service.GetByClient(5).Return);
            Assert.Equal(0.2m, service.GetByClient(6).Return);

            // With text that is not JSON, client 5 falls back to the universal 0.2 instead of an
            // exception being raised.
            db.InCore(x => x.Set<Default>().Where(d => d.ID == 190).ExecuteUpdate(s => s.SetProperty(d => d.Text, "not json")));
            Assert.Equal(0.2m, service.GetByClient(5).Return);
        }

        [Fact]
        public void ContractorService_lists_the_active_vendors_mapped_to_the_client()
        {
            using var db = new Databases();
            // Vendor 1 is active and mapped, vendor 2 is mapped but inactive, and vendor 3 is
            // active but unmapped, so only vendor 1 should be listed.
            db.AddCore(new Vendor { ID = 1, Name = "Active", Status = MenuItemStatus.Active }, new Vendor { ID = 2, Name = "Inactive", Status = MenuItemStatus.Inactive },
                new Vendor { ID = 3, Name = "Unmapped", Status = MenuItemStatus.Active });
            db.AddClient(new ContractorClientMapping { VendorID = 1, ClientCompanyID = 10 }, new ContractorClientMapping { VendorID = 2, ClientCompanyID = 10 });
            var service = new ContractorService(db.Client, db.Core);

            Assert.Equal("Active", service.GetByClient(new TemplateModel { ClientCompanyId = 10 }).Return.Single().Description);
            Assert.Equal(Tuple.Create(1, "Active"), service.GetTupleByClient(new TemplateModel { ClientCompanyId = 10 }).Single());
            Assert.Equal(Tuple.Create(1, "Active"), service.GetTupleByClient(10).Single());
            // Client ids 0 and -1 give empty results rather than errors.
            Assert.Empty(service.GetByClient(new TemplateModel { ClientCompanyId = 0 }).Return);
            Assert.Empty(service.GetTupleByClient(-1));

            using var uow = new CoreUnitOfWork(db.Core);
            // Building the service from a vendor repository plus VendorListUS gives the same
            // answers as building it from the two connection strings.
            var injected = new ContractorService(new Repository<Vendor>(uow), new VendorListUS(db.Client, db.Core));
            Assert.Equal("Active", injected.GetByClient(new TemplateModel { ClientCompanyId = 10 }).Return.Single().Description);
            Assert.Equal(Tuple.Create(1, "Active"), injected.GetTupleByClient(10).Single());
        }

        [Fact]
        public void GSTService_gives_rates_by_country_and_state_and_flags_an_unknown_country()
        {
            using var db = new Databases();
            db.AddCore(new vw_DALDEFENCountry { ID = 1, CountryCode = "AU", GST = 0.10m }, new vw_DALDEFENCountry { ID = 2, CountryCode = "NZ", GST = 0.15m },
                new MenuCountryState { ID = 20, CountryID = 2 });
            // Configure must run first, because the GSTService built with no arguments below is
            // expected to find the core database through the configuration.
            db.Configure();
            var service = new GSTService();

            Assert.Equal(0.10m, service.GetByCountry(1).Return.Rate);
            // Country 3 does not exist: Succeed is false and the single error message is
            // "CountryNotFound".
            var unknown = service.GetByCountry(3);
            Assert.False(unknown.Succeed);
            Assert.Equal("CountryNotFound", unknown.ErrorMessages.Single().Message);
            // No OrderBy is applied here, so the service's own order, AU then NZ, is part of the
            // check.
            Assert.Equal(new[] { "AU", "NZ" }, new GSTService(db.Core).ListByCountry().Return.Select(x => x.CountryCode));
            var state = new GSTService(db.Core).ListByState().Return.Single();
            // State 20 belongs to country 2 and takes that country's 0.15 rate.
            Assert.Equal((20, 0.15m), (state.StateID, state.Rate));

            using var uow = new CoreUnitOfWork(db.Core);
            var injected = new GSTService(new Reader<MenuCountryState>(new Repository<MenuCountryState>(uow)), new Reader<vw_DALDEFENCountry>(new Repository<vw_DALDEFENCountry>(uow)));
            Assert.Equal(0.15m, injected.GetByCountry(2).Return.Rate);
            Assert.Equal(new[] { "AU", "NZ" }, injected.ListByCountry().Return.Select(x => x.CountryCode));
            Assert.Equal(20, injected.ListByState().Return.Single().StateID);
        }

        [Fact]
        public void Entity_services_record_downloads_and_find_them_by_status()
        {
            using var db = new Databases();
            db.AddCore(new User { ID = 4, FirstName = "Ann" });
            // Configure comes before CommonFactory() because that constructor is given no
            // connection string.
            db.Configure();
            using var uow = new CommonFactory().Create();
            var es = new JobTemplateDownloadES(new Repository<JobTemplateDownload>(uow));
            var guid = Guid.NewGuid();

            // Add only builds the record; Insert queues it, and Commit stores it and returns a
            // count above zero.
            var dl = es.Add(guid, new TemplateModel { UserId = 4, ClientCompanyId = 10 });
            Assert.True(es.Insert(dl));
            Assert.True(uow.Commit().Return > 0);
            Assert.Equal((int)Status.Downloaded, es.GetByGuid(guid).StatusId);
            // A record still in Downloaded status is not offered for validation.
            Assert.Empty(es.GetUploadsToValidate(5));

            es.updateStatus(dl, Status.Complete, DateTime.Now, 4);
            // The lookups query the database, so each status change must be committed before it
            // can be seen.
            uow.Commit();
            Assert.Equal(dl.ID, es.GetUploadsToValidate(5).Single().ID);
            es.updateStatus(dl, Status.Validated, DateTime.Now, 4);
            uow.Commit();
            Assert.Equal(dl.ID, es.GetUploadsToProcess(5).Single().ID);
            // Once Validated, the record moves from the validation list to the processing list.
            Assert.Empty(es.GetUploadsToValidate(5));
            var stored = new CommonFactory(db.Core).Create();
            // The status lookup table holds three rows.
            Assert.Equal(3, ((CoreUnitOfWork)stored).Set<EasyLink.Core.DomainModel.JobTemplateDownloadStatus>().Count());
            // The no-tracking list still carries the related User row, seen through the first name
            // "Ann".
            Assert.Equal("Ann", es.GetListAsNoTracking(20).Single().User.FirstName);
        }

        [Fact]
        public void Entity_services_find_tokens_vendors_and_rows_by_key()
        {
            using var db = new Databases();
            var single = Guid.NewGuid();
            db.AddCore(new SingleUseToken { ID = single }, new UserToken { UserId = 4, Token = "abc" }, new Vendor { ID = 1, Name = "A" }, new Vendor { ID = 2, Name = "B" });
            using var uow = new CoreUnitOfWork(db.Core);

            var sul = new SULTokenES(new SingleUseTokensRepository(uow));
            Assert.Equal(single, sul.getToken(single).ID);
            // An unknown guid gives null rather than an error.
            Assert.Null(sul.getToken(Guid.NewGuid()));
            var tokens = new TokenES(new Repository<UserToken>(uow));
            Assert.Equal(4, tokens.getToken("abc").UserId);
            // "ab" does not find "abc", so the token must match exactly, not by prefix.
            Assert.Null(tokens.getToken("ab"));
            var vendors = new VendorES(new Repository<Vendor>(uow));
            // GetList returns B before A, the reverse of the order in which they were inserted.
            Assert.Equal(new[] { "B", "A" }, vendors.GetList().Select(x => x.Name));
            Assert.Equal("A", vendors.GetByID(1).Name);
            Assert.Null(vendors.GetByID(3));
        }
    }
}
