/*
 * Builds an SWMS payload of a hazard header and its templates for a job type, reading a database
 * cache first and otherwise asking a caching service built from the same settings. The cache
 * lifetime in minutes is read once in the constructor from a Default row, falling back to 60 when
 * its Number is null; zero or less turns cache reads off. GetByJobType wraps the payload in a
 * result and turns any exception into an error message beside an empty payload.
 */
using EasyLink.Core.CQRS;
using EasyLink.Core.DomainModel;
using EasyLink.Core.DTO;
using EasyLink.Core.Repositories;
using EasyLink.Core.Repositories.CQRS;
using EasyLink.Core.ServiceLayer.Interfaces;
using LANTEVIA.Libraries.DomainDriven.CQRS;
using LANTEVIA.Libraries.Messages;
using LANTEVIA.Libraries.Results;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace EasyLink.Core.ServiceLayer.Services
{
    public class SWMSService : ISWMSService
    {
        #region Readers
        private IReader<EHASWMSHazardCache> _daldefenHazardReader;
        private readonly IReader<Default> _defaultReader;
        #endregion
        #region Settings
        private SWMSsettings _settings;
        #endregion
        #region Constructor
        /// <summary>
        /// ID of the Default row whose Number sets the cache lifetime in minutes.
        /// </summary>
        const int _DALDEFENExpiryID = 183;
        
        private ISWMSCachingService _swmsCachingService;
        private int _cacheExpiryMinutes = 60;
        private int _cacheExpiryMinutes_Default = 60;
        public SWMSService(SWMSsettings settings)
        {
            _settings = settings;

            using (var unitOfWork = new CoreUnitOfWork(_settings.EasyLinkConnectionString))
            {
                _defaultReader = new Reader<Default>(new Repository<Default>(unitOfWork));
                // The database is read during construction, so a missing row makes Single throw
                // and the service cannot be created.
                _cacheExpiryMinutes = Convert.ToInt32(_defaultReader.Query().Filter(x => x.ID == _DALDEFENExpiryID).Single().Number ?? _cacheExpiryMinutes_Default);
            }

            // The caching service receives the same connection string, EBWSUrl, user ID and
            // authResult as this service.
            _swmsCachingService = new SWMSCachingService(
                                            new SWMSCachingService.SWMSCachingSettings()
                                                {
                                                    authResult = _settings.authResult, 
                                                    EasyLinkConnectionString = _settings.EasyLinkConnectionString, 
                                                    EBWSUrl = _settings.EBWSUrl, 
                                                    UserID = _settings.UserID
                                                }
                                            );
        }
        #endregion
        #region SWMS Methods
        /// <summary>
        /// Exceptions from getPayload do not reach the caller; the message goes into the result
        /// next to an empty payload, so callers must check the result for errors.
        /// </summary>
        public async System.Threading.Tasks.Task<IResult<SWMSPayload>> GetByJobType(int jobid, int jobTypeId)
        {
            try
            {
                SWMSPayload payload = await getPayload(jobid, jobTypeId);
                Result<SWMSPayload> result = new Result<SWMSPayload>().SetReturnValue(payload);
                return result;

            }
            catch (Exception ex)
            {
                SWMSPayload payload = new SWMSPayload();
                Result<SWMSPayload> result = new Result<SWMSPayload>().SetReturnValue(payload);
                result.AddErrorMessage(new ErrorMessage(ex.Message));
                return result;
            }
        }
        /// <summary>
        /// Tries the database cache when enabled, then calls the caching service whenever cacheOk
        /// ends false: cache disabled, no hazard, or an expired entry.
        /// </summary>
        private async System.Threading.Tasks.Task<SWMSPayload> getPayload(int jobid, int jobTypeId)
        {
            SWMSPayload payload = new SWMSPayload();
            bool cacheOk = false;
            //otherwise if allowed use cache first.
            if (this.tryUseCache())
            {
                cacheOk = true;
                using (var unitOfWork = new CoreUnitOfWork(_settings.EasyLinkConnectionString))
                {
                    _daldefenHazardReader = new Reader<EHASWMSHazardCache>(new Repository<EHASWMSHazardCache>(unitOfWork));

                    //Get Cached SWMS Hazard and it's templates and put into the payload object.
                    EHASWMSHazardCache hazard =  _daldefenHazardReader
                                                .Query()
                                                .Filter(x => x.JobTypeId == jobTypeId)
                                                .OrderBy(x => x.InsertedDate , OrderByDirection.Descending).Single();
                    if (hazard != null)
                    {
                        //check expiry time
                        if (hazard.InsertedDate < DateTime.Now.AddMinutes(-1 * _cacheExpiryMinutes))
                        {
                            cacheOk = false;
                        }
                        else
                        {
                            // A fresh entry is mapped field by field into new header and template
                            // objects, so the payload holds no cache entities.
                            payload.header = new SWMSHeader()
                            {
                                HazardId = hazard.HazardId,
                                HazardName = hazard.HazardName,
                                TemplateHeaderId = hazard.TemplateHeaderID
                            };

                            payload.templates = hazard.Templates.Select(x => new SWMSTemplate()
                            {
                                HazardId = x.HazardId,
                                Controls = x.Controls,
                                JobStep = x.JobStep,
                                PotentialHazard = x.PotentialHazard,
                                TemplateDetailId = x.TemplateDetailId,
                                TemplateHeaderId = x.TemplateHeaderId
                            }).ToList();
                            // A fresh cache hit with no templates throws instead of falling back,
                            // and GetByJobType then reports that message with an empty payload.
                            if (payload.templates.Count() == 0)
                            {
                                throw new Exception("No Header Templates for Hazard:" + payload.header.HazardName);
                            }
                        }
                    }
                    else
                    {
                        cacheOk = false;
                    }
                }
            }

            //otherwise use ewbs
            if (!cacheOk)
            {
                // Reached when the cache is disabled, has no hazard or is stale; the service's
                // Return value replaces the empty payload.
                try
                {
                    IResult<SWMSPayload> swmsResult = await _swmsCachingService.GetByJobType(jobid, jobTypeId);
                    payload = swmsResult.Return;                
                }
                catch (Exception e)
                {
                    throw e;
                }
            }

            return payload;
        }
        
        #endregion
        #region Support Functions
        /// <summary>
        /// Any value of 0 or less, including a negative stored Number, turns cache reads off so
        /// every call goes to the caching service.
        /// </summary>
        private bool tryUseCache()
        {
            return _cacheExpiryMinutes > 0;
        }
        #endregion
        #region Classes for testing
        /// <summary>
        /// Settings passed to the constructor; its values are also handed on to the caching
        /// service.
        /// </summary>
        public class SWMSsettings : ISWMSSettings
        {
            public string EasyLinkConnectionString { get; set; }
            public string EBWSUrl { get; set; }
            public int UserID { get; set; }
            public EasyLinkGlobals.EasyLinkKVP<int, string> authResult { get; set; }
        }
        #endregion
    }


}
