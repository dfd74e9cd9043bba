/*
 * Checks EnrouteSMSService's decision on whether a job's assigned user may be texted as on the
 * way, together with the ETA or the refusal reason. xUnit builds a new instance, and so new
 * databases with the same seeded jobs and user locations, for each test and each theory case, and
 * Dispose removes them afterwards.
 */
using EasyLink.Core.DomainModel;
using EasyLink.Core.ServiceLayer.Services;
using Xunit;

namespace EasyLink.Core.ServiceLayer.Tests
{
    public class EnrouteSMSTests : IDisposable
    {
        readonly Databases db = new Databases();
        readonly EnrouteSMSService service;

        public EnrouteSMSTests()
        {
            // Jobs 1 and 2 are assigned to user 4 with different addresses; job 3 has already been
            // arrived at; job 4 belongs to user 5; job 5 has no user. User 6 has no location and
            // user 7's location has a latitude only. Job 8's postcode is 9999.
            db.AddCore(new JobViewReadOnly { ID = 1, UserId = 4, address = "1 Church St", suburb = "Parramatta", postcode = "2150" },
                new JobViewReadOnly { ID = 2, UserId = 4, address = "2 Crown St", suburb = "Wollongong", postcode = "2500" },
                new JobViewReadOnly { ID = 3, UserId = 4, AR_DateTime = DateTime.Now, postcode = "2150" },
                new JobViewReadOnly { ID = 4, UserId = 5, postcode = "2150" },
                new JobViewReadOnly { ID = 5, postcode = "2150" },
                new JobViewReadOnly { ID = 6, UserId = 6, postcode = "2150" },
                new JobViewReadOnly { ID = 7, UserId = 7, postcode = "2150" },
                new JobViewReadOnly { ID = 8, UserId = 4, address = "Nowhere", postcode = "9999" },
                new MSDALocation { UserId = 4, Latitude = -37.81m, Longitude = 144.96m },
                new MSDALocation { UserId = 4, Latitude = -33.8688m, Longitude = 151.2093m },
                new MSDALocation { UserId = 7, Latitude = -33.8688m });
            service = new EnrouteSMSService(db.Core, "no-key");
        }

        public void Dispose() => db.Dispose();

        [Fact]
        public void An_assigned_job_on_the_way_may_be_texted_with_an_eta_that_grows_with_distance()
        {
            var near = service.getSMSRuleResult(1, 4).Return;
            var far = service.getSMSRuleResult(2, 4).Return;
            Assert.True(near.okToSend);
            Assert.Null(near.reason);
            // The ranges test a rough size rather than an exact minute: the job farther away must
            // give the larger ETA.
            Assert.InRange(near.eta_minutes, 20, 30);
            Assert.True(far.okToSend);
            Assert.InRange(far.eta_minutes, 80, 90);
        }

        /// <summary>
        /// Each case is built to trip one rule. Its reason string must match exactly.
        /// </summary>
        [Theory]
        [InlineData(99, 4, "job not found")]
        [InlineData(3, 4, "already arrived on job")]
        [InlineData(4, 4, "this user is not assigned to the job")]
        [InlineData(5, 4, "no user assigned to the job")]
        [InlineData(6, 6, "user has no known location")]
        [InlineData(7, 7, "user location incomplete")]
        [InlineData(8, 4, "job location unavailable")]
        public void Each_rule_refuses_with_its_reason(int jobId, int userId, string reason)
        {
            // A refusal is reported through okToSend and reason on the returned value, so Return
            // is present even when sending is refused.
            var result = service.getSMSRuleResult(jobId, userId).Return;
            Assert.False(result.okToSend);
            Assert.Equal(reason, result.reason);
        }
    }
}
