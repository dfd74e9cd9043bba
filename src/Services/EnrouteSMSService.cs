/*
 * Decides whether an en-route SMS may be sent for a job and user, and with what ETA. Inside one
 * CoreUnitOfWork it loads the job and the user's MSDA location row, then runs applyJobRules on the
 * job. Only when those rules pass does it check the user's coordinates, geocode the job address
 * and ask the geocode helper for an ETA in minutes. The EnrouteResult carries okToSend, a reason
 * and eta_minutes, and okToSend is true only when no step has set a reason.
 */
using EasyLink.Enum;
using System;
using System.Linq;
using LANTEVIA.Libraries.DomainDriven;
using LANTEVIA.Libraries.Helpers;
using LANTEVIA.Libraries.Results;
using EasyLink.Core.CQRS;
using EasyLink.Core.DomainModel;
using EasyLink.Core.DTO;
using EasyLink.Core.Repositories;
using LANTEVIA.Libraries.DomainDriven.CQRS;
using EasyLink.Core.Repositories.CQRS;

namespace EasyLink.Core.ServiceLayer.Services
{
    public class EnrouteSMSService
    {
        string _EasyBuildConnectionString;
        IReader<JobViewReadOnly> _jobReader;
        IReader<MSDALocation> _msdaLocationReader;

        IGeocodeHelper _geocodeHelper;
        string _apiKey;

        public EnrouteSMSService(string connStr, string apiKey)
        {
            _EasyBuildConnectionString = connStr;
            _apiKey = apiKey;
            // Geocoding and ETA lookups go through the Google helper built with this key.
            _geocodeHelper = new GoogleGeocodeHelper(apiKey);
        }

        public IResult<EnrouteResult> getSMSRuleResult(int jobId, int userId)
        {
            //get the job data from repo
            //get the msda location data from repo
            Result<EnrouteResult> result = new Result<EnrouteResult>();
            JobViewReadOnly job = null;
            MSDALocation loc = null;
            EnrouteResult ruleResult;

            //access thru CQRS
            using (var unitOfWork = new CoreUnitOfWork(_EasyBuildConnectionString))
            {
                // Both readers are rebuilt on the unit of work opened for this call, so they are
                // only valid inside the using block.
                this._jobReader = new Reader<JobViewReadOnly>(new Repository<JobViewReadOnly>(unitOfWork));
                job = this._jobReader.Query().Filter(x => x.ID == jobId).Single();

                this._msdaLocationReader = new Reader<MSDALocation>(new Repository<MSDALocation>(unitOfWork));
                // Rows are ordered by ID descending, so the row with the highest ID for this user
                // comes first.
                loc = this._msdaLocationReader.Query().Filter(x => x.UserId == userId).OrderBy(x => x.ID, OrderByDirection.Descending).Single();
            }

            //apply job status rules to job data
            ruleResult = applyJobRules(job, userId);

            // A true okToSend here also guarantees job is not null, since applyJobRules sets a
            // reason for a missing job.
            if(ruleResult.okToSend)
            {
                // Starts fresh with okToSend false; any failed location step below sets a reason
                // that keeps it false.
                ruleResult = new EnrouteResult() { okToSend = false };

                if(loc!=null)
                {
                    //Find user coords
                    if (loc.Latitude.HasValue && loc.Longitude.HasValue)
                    {
                        //Find job location via geocode helper
                        IResult<GeoLocationDto> jobLocation = _geocodeHelper.GetLocation(String.Format("{0} {1} {2}", job.address, job.suburb, job.postcode));

                        if(jobLocation.Succeed)
                        {
                            //Find ETA via geocode helper
                            IResult<int> ETA = _geocodeHelper.GetETA((double)loc.Latitude.Value, (double)loc.Longitude.Value, jobLocation.Return.Latitude, jobLocation.Return.Longitude);

                            if(ETA.Succeed) ruleResult.eta_minutes = ETA.Return;
                                else ruleResult.reason = "GetETA call failed";
                        }
                        else ruleResult.reason = "job location unavailable";
                    }
                    else ruleResult.reason = "user location incomplete";
                }
                else ruleResult.reason = "user has no known location";

                ruleResult.okToSend = String.IsNullOrEmpty(ruleResult.reason);

                //package response
                result = new Result<EnrouteResult>().SetReturnValue(ruleResult);
            }
            else
            {
                //package response
                result = new Result<EnrouteResult>().SetReturnValue(ruleResult);
            }

            return result;
        }

        /// <summary>
        /// Checks run in sequence and a later reason overwrites an earlier one; for example, a job
        /// that has already arrived and is assigned to another user ends with "this user is not
        /// assigned to the job".
        /// </summary>
        private EnrouteResult applyJobRules(JobViewReadOnly job, int userId)
        {
            EnrouteResult result = new EnrouteResult();

            if (job != null)
            {
                if (job.AR_DateTime.HasValue)
                {
                    result.reason = "already arrived on job";
                }

                if(job.UserId.HasValue)
                {
                    if(job.UserId != userId)
                    {
                        result.reason = "this user is not assigned to the job";
                    }
                }
                else
                {
                    result.reason = "no user assigned to the job";
                }
            }
            else
            {
                result.reason = "job not found";
            }

            // okToSend is true only when no rule set a reason.
            result.okToSend = String.IsNullOrEmpty(result.reason);
            return result;
        }
    }
}
