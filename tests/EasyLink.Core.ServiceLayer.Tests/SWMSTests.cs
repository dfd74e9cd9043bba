/*
 * Tests SWMSService.GetByJobType, which returns a hazard header and its job-step templates,
 * fetching them from the EasyLinkServices server and caching them as EHASWMSHazardCache rows with
 * EHASWMSTemplateCache children, and SWMSCachingService.Expire, which prunes that cache by group.
 * Cached rows answer later calls even when the server is gone, unless they are older than the
 * setting in Default 183 or that setting is 0. Failures come back as a payload with a null header
 * plus the error.
 */
using EasyLink.Core.DomainModel;
using EasyLink.Core.ServiceLayer.Services;
using EasyLinkGlobals;
using Microsoft.EntityFrameworkCore;
using Xunit;

namespace EasyLink.Core.ServiceLayer.Tests
{
    public class SWMSTests : IDisposable
    {
        readonly Databases db = new Databases();

        public SWMSTests()
        {
            // The cache tests depend on this setting: at 30 a row inserted 31 minutes ago is
            // fetched again, and 0 makes every call fetch.
            db.AddCore(new Default { ID = 183, Number = 30 });
        }

        public void Dispose() => db.Dispose();

        SWMSService service(string url) => new SWMSService(new SWMSService.SWMSsettings
        {
            EasyLinkConnectionString = db.Core,
            EBWSUrl = url,
            UserID = 4,
            authResult = new EasyLinkKVP<int, string> { Key = 4, Value = "token-of-ann" }
        });

        List<EHASWMSHazardCache> cache() => db.InCore(x => x.Set<EHASWMSHazardCache>().OrderBy(c => c.ID).ToList());

        /// <summary>
        /// Each row gets one template child, which the template counts in the expiry test rely on.
        /// </summary>
        static EHASWMSHazardCache row(int hazardId, int groupId, DateTime inserted, string name = "Cached") => new EHASWMSHazardCache
        {
            JobTypeId = 1, HazardId = hazardId, HazardName = name, SWMSGroupId = groupId, InsertedDate = inserted,
            Templates = { new EHASWMSTemplateCache { HazardId = hazardId, JobStep = "step" } }
        };

        [Fact]
        public async Task GetByJobType_fetches_and_caches_then_answers_from_the_cache()
        {
            // Not disposed with await using, so the server can be shut down partway through.
            var standIn = await StandIn.Start();
            string url = standIn.Url;
            var fetched = (await service(url).GetByJobType(50, 1)).Return;
            Assert.Equal(("Working at heights", 11, 101), (fetched.header.HazardName, fetched.header.HazardId, fetched.header.TemplateHeaderId));
            Assert.Equal(new[] { "Set up ladder", "Work on roof" }, fetched.templates.Select(x => x.JobStep));
            Assert.Equal(2, cache().Single().Templates.Count);
            // With the server gone, the next call can only succeed from the cache.
            await standIn.DisposeAsync();

            var cached = await service(url).GetByJobType(50, 1);
            Assert.True(cached.Succeed);
            Assert.Equal(fetched.header.HazardName, cached.Return.header.HazardName);
            Assert.Equal(new[] { 1001, 1002 }, cached.Return.templates.Select(x => x.TemplateDetailId).OrderBy(x => x));
        }

        [Fact]
        public async Task A_hazard_with_no_templates_is_cached_with_an_empty_list()
        {
            await using var standIn = await StandIn.Start();
            // The second argument is the job type the cache row is stored under.
            var fetched = await service(standIn.Url).GetByJobType(9005, 44);
            Assert.True(fetched.Succeed);
            Assert.Equal(("Hot works", 504, 704), (fetched.Return.header.HazardName, fetched.Return.header.HazardId, fetched.Return.header.TemplateHeaderId));
            Assert.Empty(fetched.Return.templates);
            Assert.Empty(cache().Single(x => x.JobTypeId == 44).Templates);

            var cached = await service(standIn.Url).GetByJobType(9005, 44);
            // Served from the cache, an empty template list is reported as an error, while the
            // first fetch returned it without one.
            Assert.Equal("No Header Templates for Hazard:Hot works", cached.ErrorMessages.Single().Message);
        }

        [Fact]
        public async Task The_cache_is_skipped_when_off_or_expired()
        {
            await using var standIn = await StandIn.Start();
            // Aged 31 minutes, past the setting of 30, so the call fetches and caches a second
            // row.
            db.AddCore(row(11, 1, DateTime.Now.AddMinutes(-31), "Expired"));
            Assert.Equal("Working at heights", (await service(standIn.Url).GetByJobType(50, 1)).Return.header.HazardName);
            Assert.Equal(2, cache().Count);

            // Number 0 turns caching off, so the call fetches again and adds a third row.
            db.InCore(x => x.Set<Default>().Where(d => d.ID == 183).ExecuteUpdate(s => s.SetProperty(d => d.Number, 0)));
            await service(standIn.Url).GetByJobType(50, 1);
            Assert.Equal(3, cache().Count);
        }

        [Fact]
        public async Task Failures_come_back_as_an_empty_payload_with_the_error()
        {
            // Nothing serves loopback port 9, so the request fails.
            var unreachable = await service("http://127.0.0.1:9").GetByJobType(50, 1);
            Assert.False(unreachable.Succeed);
            Assert.Null(unreachable.Return.header);

            var fresh = row(11, 1, DateTime.Now);
            fresh.Templates.Clear();
            db.AddCore(fresh);
            // The fresh cached row answers without the server, and its empty Templates produces
            // the error.
            var empty = await service("http://127.0.0.1:9").GetByJobType(50, 1);
            Assert.Equal("No Header Templates for Hazard:Cached", empty.ErrorMessages.Single().Message);
        }

        [Fact]
        public async Task Expire_keeps_the_two_newest_rows_of_each_hazard_in_the_group()
        {
            var now = DateTime.Now;
            // Hazard 11's rows get IDs 1 to 4, aged 4, 1, 3 and 2 minutes, so the two newest are
            // IDs 2 and 4; hazard 13 is in group 2 and is left alone.
            db.AddCore(row(11, 1, now.AddMinutes(-4)), row(11, 1, now.AddMinutes(-1)), row(11, 1, now.AddMinutes(-3)), row(11, 1, now.AddMinutes(-2)),
                row(12, 1, now), row(13, 2, now.AddMinutes(-9)), row(13, 2, now.AddMinutes(-8)), row(13, 2, now.AddMinutes(-7)));
            var caching = new SWMSCachingService(new SWMSCachingService.SWMSCachingSettings { EasyLinkConnectionString = db.Core });

            Assert.True((await caching.Expire(1)).Return.Status);
            var left = cache();
            Assert.Equal(new[] { 2, 4 }, left.Where(x => x.HazardId == 11).Select(x => x.ID));
            Assert.Single(left, x => x.HazardId == 12);
            Assert.Equal(3, left.Count(x => x.HazardId == 13));
            // Eight rows had one template each; the two removed hazard rows take their templates
            // with them, leaving six.
            Assert.Equal(6, db.InCore(x => x.Set<EHASWMSTemplateCache>().Count()));
        }
    }
}
