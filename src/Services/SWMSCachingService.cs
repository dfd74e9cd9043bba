/*
 * Fetches SWMS hazard and template data for a job and job type from a remote web service and
 * returns it as a payload. It also writes a copy of that data to a cache table over the EasyLink
 * connection string. GetByJobType calls getPayloadWS, which asks the service for headers, takes
 * the first, and then asks for that hazard's template details. A cache row is saved through Add
 * whenever that detail list is non-null. Expire trims a group's cache so that each of its hazards
 * keeps only its two newest rows. Add and purgeCache rebuild the reader and writer fields over
 * their own short units of work, and Delete relies on purgeCache having set them first.
 */
using EasyLink.Core.CQRS;
using EasyLink.Core.DomainModel;
using EasyLink.Core.DTO;
using EasyLink.Core.Repositories;
using EasyLink.Core.Repositories.CQRS;
using EasyLink.Core.ServiceLayer.Interfaces;
using EasyLink.Clients;
using EasyLink.Clients.Base;
using EasyLink.Clients.Contracts;
using EasyLink.Clients.Helpers;
using LANTEVIA.Libraries.DomainDriven.CQRS;
using LANTEVIA.Libraries.Results;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace EasyLink.Core.ServiceLayer.Services
{
    public class SWMSCachingService : ISWMSCachingService
    {
        /// <summary>
        /// Reassigned in Add and purgeCache to a writer over that call's unit of work, so it works
        /// only while that unit of work is open.
        /// </summary>
        private IWriter<EHASWMSHazardCache> _daldefenHazardWriter;
        private IReader<EHASWMSHazardCache> _daldefenHazardReader;
        private SWMSCachingSettings _settings;
        private SWMSClient _swmsClient;

        private EasyBuildHelper _easyBuildHelper;

        // default
        private int _cacheExpiryMinutes = 60;

        const int _DALDEFENExpiryID = 183;

        /// <summary>
        /// The settings supply the cache connection string, the service host and the auth result
        /// that goes into every request.
        /// </summary>
        public SWMSCachingService(SWMSCachingSettings settings)
        {
            _settings = settings;
            _easyBuildHelper = new EasyBuildHelper();
        }

        public async Task<IResult<SWMSPayload>> GetByJobType(int jobid, int jobTypeId)
        {
            var payload = await getPayloadWS(jobid, jobTypeId);

            var result = new Result<SWMSPayload>().SetReturnValue(payload);
            return result;
        }

        public async Task<IResult<Base>> Expire(int groupId)
        {
            Base dto = new Base();
            // A keep of 2 leaves the two newest rows per hazard. Status is true only if the whole
            // purge ran without throwing.
            dto.Status = purgeCache(groupId, 2);
            var result = new Result<Base>().SetReturnValue(dto);
            return result;
        }

        private async Task<SWMSPayload> getPayloadWS(int jobid, int jobTypeId)
        {
            SWMSPayload payload = new SWMSPayload();

            // A new client is built on each call, pointed at the service host from the settings.
            BaseClient.settings swmsClientSettings = new BaseClient.settings()
            {
                ControllerName = "SWMS",
                ServiceHost = _settings.EBWSUrl,
                currentUserBase = new WebServiceUser(),
            };

            _swmsClient = new SWMSClient(swmsClientSettings);

            var headerRequest = _easyBuildHelper.buildSWMSJobTypeRequest(_settings.authResult, jobid, jobTypeId);

            var headerResponse = await _swmsClient.GetSWMSHeaderByHazardJobTypeAsync(headerRequest).ConfigureAwait(false);

            // With no headers the payload stays empty and nothing is cached. Only the first header
            // is used.
            if (headerResponse.SWMSHeaders.Count > 0)
            {
                var swmsHeader = headerResponse.SWMSHeaders.FirstOrDefault();

                // A header without a hazard ID also leaves the payload empty and skips both the
                // template request and the cache write.
                if (swmsHeader.HazardID.HasValue)
                {
                    payload.header = new SWMSHeader()
                    {
                        HazardId = swmsHeader.HazardID.Value,
                        HazardName = swmsHeader.Hazard,
                        TemplateHeaderId = swmsHeader.TemplateHeaderID
                    };

                    var hazListRequest = _easyBuildHelper.buildSWMSHazListRequest(_settings.authResult, swmsHeader.HazardID.Value);

                    var hazListResponse = await _swmsClient.GetSWMSTemplateByHazardIDAsync(hazListRequest).ConfigureAwait(false);

                    // When the details are null, the payload keeps its header but no cache row is
                    // written. An empty but non-null list still gets cached.
                    if (hazListResponse.TemplateDetails != null)
                    {
                        if (hazListResponse.TemplateDetails.Count > 0)
                        {
                            payload.templates = hazListResponse.TemplateDetails
                                .Select(x => new SWMSTemplate()
                                {
                                    Controls = x.Controls,
                                    HazardId = x.HazardID.Value,
                                    JobStep = x.JobStep,
                                    PotentialHazard = x.PotentialHazard,
                                    TemplateDetailId = x.TemplateDetailID,
                                    TemplateHeaderId = x.TemplateHeaderID
                                })
                                .ToList();
                        }
                        // cache payload
                        Add(payload, jobTypeId, swmsHeader);
                    }
                }
            }

            // Add runs synchronously before this return, so the caller waits for the cache commit,
            // and the commit result is ignored.
            return payload;
        }

        private IResult<int> Update(SWMSPayload payload)
        {
            Action<EHASWMSHazardCache> act = haz =>
            {
                UpdateFromPayload(haz, payload);
            };

            // Update is not called in this class, and _daldefenHazardWriter is only assigned inside Add
            // or purgeCache.
            _daldefenHazardWriter.Update(payload.header.HazardId, act);
            return _daldefenHazardWriter.UnitOfWork.Commit();
        }

        /// <summary>
        /// Fills the row with the job type, the group (0 when the header has none), the template
        /// header and the current time. UpdateFromPayload then adds the hazard fields and template
        /// children, and the row is committed in a new unit of work.
        /// </summary>
        private IResult<int> Add(SWMSPayload payload, int jobTypeId, HeaderDetail swmsHeader)
        {
            EHASWMSHazardCache cache = new EHASWMSHazardCache()
            {
                JobTypeId = jobTypeId,
                SWMSGroupId = swmsHeader.GroupID ?? 0,
                TemplateHeaderID = swmsHeader.TemplateHeaderID,
                InsertedDate = DateTime.Now
            };

            UpdateFromPayload(cache, payload);

            using (var uow = new CoreUnitOfWork(_settings.EasyLinkConnectionString))
            {
                _daldefenHazardWriter = new Writer<EHASWMSHazardCache>(new Repository<EHASWMSHazardCache>(uow));
                _daldefenHazardWriter.Add(cache);
                return _daldefenHazardWriter.UnitOfWork.Commit();
            }
        }

        /// <summary>
        /// Copies the header's hazard ID and name, then appends one template cache row per payload
        /// template, each stamped with the current time. Existing entries in Templates are kept,
        /// not replaced.
        /// </summary>
        private void UpdateFromPayload(EHASWMSHazardCache haz, SWMSPayload payload)
        {
            if (haz == null)
            {
                haz = new EHASWMSHazardCache();
            }

            haz.HazardId = payload.header.HazardId;
            haz.HazardName = payload.header.HazardName;

            foreach (var template in payload.templates)
            {
                EHASWMSTemplateCache tc = new EHASWMSTemplateCache()
                {
                    HazardId = template.HazardId,
                    Controls = template.Controls,
                    InsertedDate = DateTime.Now,
                    JobStep = template.JobStep,
                    PotentialHazard = template.PotentialHazard,
                    TemplateDetailId = template.TemplateDetailId,
                    TemplateHeaderId = template.TemplateHeaderId
                };

                haz.Templates.Add(tc);
            }
        }

        /// <summary>
        /// For each distinct hazard in the group, it loads every cache row for that hazard, newest
        /// first, skips the first keep rows and deletes the rest. For example, with keep 2 and rows
        /// inserted at t1&lt;t2&lt;t3, the order is t3, t2, t1, so only t1 is deleted.
        /// </summary>
        private bool purgeCache(int groupID, int keep)
        {
            bool result = false;
            try
            {
                using (var uow = new CoreUnitOfWork(_settings.EasyLinkConnectionString))
                {
                    _daldefenHazardReader = new Reader<EHASWMSHazardCache>(new Repository<EHASWMSHazardCache>(uow));
                    _daldefenHazardWriter = new Writer<EHASWMSHazardCache>(new Repository<EHASWMSHazardCache>(uow));

                    var purges = _daldefenHazardReader.Query().Filter(x => x.SWMSGroupId == groupID)
                        .OrderBy(x => x.HazardId)
                        .List()
                        .Select(x => x.HazardId)
                        .Distinct();

                    foreach (var hazardId in purges)
                    {
                        // This query filters by hazard only, not by group, so rows of the same
                        // hazard in other groups count toward the kept ones and can be deleted.
                        var ids = _daldefenHazardReader.Query().Filter(x => x.HazardId == hazardId)
                            .OrderBy(x => x.InsertedDate, OrderByDirection.Descending)
                            .List()
                            .Skip(keep)
                            .Select(x => x.ID);

                        if (ids != null)
                        {

                            // Each deletion commits on its own, so a failure partway leaves the
                            // earlier deletions in place.
                            foreach (var id in ids)
                            {
                                Delete(id);
                            }
                        }
                    }
                }
                // This is reached only if every lookup and delete finished. Any exception leaves
                // the result false.
                result = true;
            }
            catch (Exception ex)
            {
                var xm = ex.Message;
            }
            return result;
        }

        /// <summary>
        /// Single expects exactly one row with this ID. The row is deleted and committed through
        /// the reader and writer that purgeCache set over its open unit of work.
        /// </summary>
        private IResult<int> Delete(int ID)
        {
            var haz = _daldefenHazardReader.Query().Filter(x => x.ID == ID).Single();
            var templates = haz.Templates;
            _daldefenHazardWriter.Delete(haz);
            return _daldefenHazardWriter.UnitOfWork.Commit();
        }

        #region settings

        public class SWMSCachingSettings : ISWMSCachingSettings
        {
            public string EasyLinkConnectionString { get; set; }
            public string EBWSUrl { get; set; }
            public int UserID { get; set; }
            /// <summary>
            /// Passed into both request builders as the caller's authentication.
            /// </summary>
            public EasyLinkGlobals.EasyLinkKVP<int, string> authResult { get; set; }
        }
        #endregion
    }
}
