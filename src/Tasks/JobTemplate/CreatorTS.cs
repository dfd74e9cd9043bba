/*
 * Creates scheduled jobs from job templates and records the job IDs that come back. CreateBatch
 * checks authorization and asks the period service for two lists of periods: those to process and
 * those past their run date. For each client in the fixed client list and each period, it reads up
 * to the batch size of templates that still lack a job ID. getBatchRequestModel turns those
 * templates into job entries using client location data, and processTemplates posts them to the
 * internal services AddBatch endpoint. processJobResults then saves each returned job ID through
 * the template service, committing the core unit of work once per item. Errors from every step are
 * merged into one result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using EasyLink.Core.ServiceLayer.Entities;
using EasyLink.Core.DomainModel;
using EasyLink.Meta.CodeDebt;
using EasyLink.Core.ServiceLayer.UtilityServices;
using EasyLink.Core.DTO.JobTemplate;
using EasyLink.Core.CQRS;
using EasyLink.Doc.DomainModel;
using EasyLink.Core.Contracts.Request;
using EasyLink.Clients.InternalServices;
using EasyLink.Helpers.Client;
using EasyLink.Enum;
using Newtonsoft.Json;
using EasyLink.Mappers;
using EasyLink.Core.DTO;
using EasyLink.Core.Repositories;
using EasyLink.Core.Repositories.CQRS;
using EasyLink.Core.Repository;
using EasyLink.Doc.Repositories.CQRS;
using EasyLink.Client.Repositories.CQRS;
using EasyLink.Doc.Repositories;
using EasyLink.Client.Repositories;
using EasyLink.Client.DomainModel;
using LANTEVIA.Libraries.Results;
using JobTemplateDownload = EasyLink.Core.DomainModel.JobTemplateDownload;



namespace EasyLink.Core.ServiceLayer.Tasks.JobTemplate
{
    public class CreatorTS : BaseTS, ICreatorTS
    {
        //--The EasyLink Core UnitOfWork & Repos  ----
        private string _EasyLinkCoreConnectionString;
        private string _EasyLinkClientConnectionString;
        private string _EasyLinkDocConnectionString;
        private string _periodComparisonDate;
        private IJobTemplateDownloadES _jtdES;
        private IJobTemplateES _jtES;
        private IJobTemplatePeriodES _jtpES;
        private IJobTemplateBatcherUS _jtbUS;
        private IJobTemplatePeriodUS _jtpUS;
        private IAuthorizationUS _authUS;
        private IJobTemplateUS _jtUS;
        private IRepository<JobTemplateDownload> _jtdRepo;
        private IRepository<EasyLink.Core.DomainModel.JobTemplate> _jtRepo;
        private IRepository<JobTemplatePeriod> _jtpRepo;
        private IRepository<EasyLink.Client.DomainModel.ContractorClientMapping> _ccmRepo;
        private IReader<ReportFile> _reportReader;
        private IReader<MenuDALDEFENJobType> _jobTypeReader;
        private IReader<EasyLink.Client.DomainModel.ClientCompanyLocation> _ccLocationReader;
        private IWriter<ReportFile> _rfWriter;
        private ICoreUnitOfWork _core_UnitOfWork;
        private IDocUnitOfWork _doc_UnitOfWork;
        private IClientUnitOfWork _client_UnitOfWork;
        private IContractorClientMappingES _ccmES;
        private List<Tuple<int, string>> _centres;
        private dtoMapper _dtoMapper;
        /// <summary>
        /// Read-only list with one client ID; CreateBatch runs both period passes once for each
        /// entry, and calling Add on it throws NotSupportedException.
        /// </summary>
        private IList<int> _clientsToProcess = new List<int>() { 2721 }.AsReadOnly();
        private VendorList _vendorLister;
        private IEasyLinkInternalServicesClient _internalServiceClient;
        private InternalServicesClientHelper _internalServiceClientHelper;
        private BaseRequest _request;
        private string _internalServicesURL;
        /// <summary>
        /// Upper bound on templates read for one client and period in one pass; it feeds Take in
        /// both queries of CreateBatch.
        /// </summary>
        private int _jobBatchSize;

        /// <summary>
        /// This constructor does not set the period service, so _jtpES stays null; CreateBatch
        /// reads periods through jtpUS. The core unit of work is the one that jtUS writes through,
        /// so its commit saves the created job IDs.
        /// </summary>
        public CreatorTS(
            IJobTemplateDownloadES jtdES,
            IReader<ReportFile> reportReader,
            IWriter<ReportFile> rfWriter,
            IReader<MenuDALDEFENJobType> jobTypeReader,
            IReader<EasyLink.Client.DomainModel.ClientCompanyLocation> ccLocationReader,
            IJobTemplateES jtES,
            IJobTemplateBatcherUS jtbUS,
            IJobTemplatePeriodUS jtpUS,
            IAuthorizationUS authUS,
            IContractorClientMappingES ccmES,
            IJobTemplateUS jtUS,
            string internalServicesURL,
            int jobBatchSize,
            ICoreUnitOfWork coreUnitOfWork) :
            base(authUS)
        {
            // This unit of work should be the one behind jtUS's repository, or the per-item Commit
            // in processJobResults will not save what updateJobData changed.
            _core_UnitOfWork = coreUnitOfWork;
            _reportReader = reportReader;
            _jtdES = jtdES;
            _rfWriter = rfWriter;
            _jobTypeReader = jobTypeReader;
            _ccLocationReader = ccLocationReader;
            _jtES = jtES;
            _jtbUS = jtbUS;
            _jtpUS = jtpUS;
            _authUS = authUS;
            _ccmES = ccmES;
            _jtUS = jtUS;
            _dtoMapper = new dtoMapper();
            _internalServicesURL = internalServicesURL;
            // The URL must be assigned before setRequest runs, because setRequest copies the field
            // into the request object at that moment.
            _jobBatchSize = jobBatchSize;

            //----Setup InternalServicesClient & Helper_Start------
            setRequest();
            //----Setup InternalServicesClient & Helper_End------

        }

        /// <summary>
        /// Builds every service and repository itself from the connection strings through
        /// initilialise, and passes the authorization service to the base constructor.
        /// </summary>
        public CreatorTS(
            string EasyLinkCoreConnectionString,
            string EasyLinkClientConnectionString,
            string EasyLinkDocConnectionString,
            string periodComparisonDate,
            string internalServicesURL,
            IAuthorizationUS authUS,
            int jobBatchSize) :
            base(authUS)
        {
            initilialise(
            EasyLinkCoreConnectionString,
            EasyLinkClientConnectionString,
            EasyLinkDocConnectionString,
            periodComparisonDate,
            internalServicesURL,
            jobBatchSize);
        }

        /// <summary>
        /// Same setup as the constructor above, but the base constructor receives the core
        /// connection string instead of an authorization service.
        /// </summary>
        public CreatorTS(
            string EasyLinkCoreConnectionString,
            string EasyLinkClientConnectionString,
            string EasyLinkDocConnectionString,
            string periodComparisonDate,
            string internalServicesURL,
            int jobBatchSize) :
            base(EasyLinkCoreConnectionString)
        {
            initilialise(
            EasyLinkCoreConnectionString,
            EasyLinkClientConnectionString,
            EasyLinkDocConnectionString,
            periodComparisonDate,
            internalServicesURL,
            jobBatchSize);
        }


        /// <summary>
        /// Wires the object graph by hand, so the order matters: the three units of work come
        /// first, then the repositories on them, then the entity services on those repositories,
        /// then the use-case services on those entity services.
        /// </summary>
        private void initilialise(
            string EasyLinkCoreConnectionString,
            string EasyLinkClientConnectionString,
            string EasyLinkDocConnectionString,
            string periodComparisonDate,
            string internalServicesURL,
            int jobBatchSize)
        {
            //--Setup the EasyLink Core DB Services & Repositories_START----
            _EasyLinkCoreConnectionString = EasyLinkCoreConnectionString;
            _EasyLinkClientConnectionString = EasyLinkClientConnectionString;
            _EasyLinkDocConnectionString = EasyLinkDocConnectionString;
            _periodComparisonDate = periodComparisonDate;
            // Each database gets its own unit of work. All core repositories share this one, so a
            // Commit on it saves the template changes made by any core service.
            _core_UnitOfWork = new CoreUnitOfWork(_EasyLinkCoreConnectionString);
            _doc_UnitOfWork = new DocUnitOfWork(_EasyLinkDocConnectionString);
            _client_UnitOfWork = new ClientUnitOfWork(_EasyLinkClientConnectionString);
            _jtdRepo = new EasyLink.Core.Repositories.Repository<JobTemplateDownload>(_core_UnitOfWork);
            // _jtUS and _jtbUS are built on _jtES, which wraps this repository. Because of that
            // chain, committing _core_UnitOfWork in processJobResults persists updateJobData's
            // work.
            _jtRepo = new EasyLink.Core.Repositories.Repository<EasyLink.Core.DomainModel.JobTemplate>(_core_UnitOfWork);
            _jtpRepo = new EasyLink.Core.Repositories.Repository<JobTemplatePeriod>(_core_UnitOfWork);
            _ccmRepo = new EasyLink.Client.Repositories.Repository<EasyLink.Client.DomainModel.ContractorClientMapping>(_client_UnitOfWork);
            _jtdES = new JobTemplateDownloadES(_jtdRepo);
            _jtES = new JobTemplateES(_jtRepo);
            _jtpES = new JobTemplatePeriodES(_jtpRepo);
            _ccmES = new ContractorClientMappingES(_ccmRepo);
            _jtbUS = new JobTemplateBatcherUS(_jtES);
            // The comparison date string is passed through unchanged; which periods count as due
            // is decided inside JobTemplatePeriodUS.
            _jtpUS = new JobTemplatePeriodUS(_jtpES,_periodComparisonDate);
            _jtUS = new JobTemplateUS(_jtES);
            // The reader and the writer each get their own ReportFile repository, but both sit on
            // the same doc unit of work.
            _reportReader = new EasyLink.Doc.Repositories.CQRS.Reader<ReportFile>(new EasyLink.Doc.Repositories.Repository<ReportFile>(_doc_UnitOfWork));
            _rfWriter = new EasyLink.Doc.Repositories.CQRS.Writer<ReportFile>(new EasyLink.Doc.Repositories.Repository<ReportFile>(_doc_UnitOfWork));
            _jobTypeReader = new EasyLink.Core.Repositories.CQRS.Reader<EasyLink.Core.DomainModel.MenuDALDEFENJobType>(new EasyLink.Core.Repositories.Repository<EasyLink.Core.DomainModel.MenuDALDEFENJobType>(_core_UnitOfWork));
            _ccLocationReader = new EasyLink.Client.Repositories.CQRS.Reader<EasyLink.Client.DomainModel.ClientCompanyLocation>(new EasyLink.Client.Repositories.Repository<EasyLink.Client.DomainModel.ClientCompanyLocation>(_client_UnitOfWork));
            _dtoMapper = new dtoMapper();

            _vendorLister = new VendorList();

            _internalServicesURL = internalServicesURL;
            _jobBatchSize = jobBatchSize;
            // Runs last so the request picks up the URL assigned just above.
            setRequest();
            //--Setup the EasyLink Core DB Services & Repositories_END______
        }

        /// <summary>
        /// Creates a fresh client, a request carrying the current _internalServicesURL as wsUrl,
        /// and a helper that wraps the client. processTemplates posts through this helper and
        /// request.
        /// </summary>
        private void setRequest()
        {
            //--Setup InternalServicesClient & Helper_Start------
            _internalServiceClient = new EasyLinkInternalServicesClient();
            _request = new BaseRequest();
            _request.wsUrl = _internalServicesURL;
            _internalServiceClientHelper = new InternalServicesClientHelper(_internalServiceClient);
            //--Setup InternalServicesClient & Helper_End------
        }



        /// <summary>
        /// Authorizes with an empty ID list, then runs two passes of the same per-client,
        /// per-period processing. The first pass covers periods to process and the second covers
        /// periods past their run date. The errors from every processTemplates call are merged into
        /// one dto.
        /// </summary>
        public async Task<LANTEVIA.Libraries.Results.IResult<DTO.Base>> CreateBatch( TokenModel requestModel)
        {
            DTO.Base dto = new DTO.Base();


            JobTemplateProcessResult dtoProc = new JobTemplateProcessResult();

            // If authorize returns false, neither period pass runs, and the result is built from
            // the untouched dto.
            if (authorize(new List<int>(), requestModel))
            {

                PeriodsToProcessResult periodResult = _jtpUS.getPeriodsToProcess();

                if (periodResult.status)
                {
                    // A failed status or an empty period list skips this pass only; the
                    // post-run-date pass below still runs.
                    if (periodResult.periods.Count > 0)
                    {
                        foreach (Int32 clientId in _clientsToProcess)
                        {
                            foreach (int periodId in periodResult.periods)
                            {
                                // A template qualifies when visit 1 has no job yet, or when it is
                                // a WinterAndSummer template whose visit 2 has no job. Take has no
                                // ordering, so the database decides which rows are read. For
                                // example, with a batch size of 50 and 120 qualifying templates,
                                // only 50 are sent in this pass.
                                List<EasyLink.Core.DomainModel.JobTemplate> jobTemplatesToProcess =
                                    _jtES
                                        .GetQueryNoTracking()
                                        .Where(x => x.PeriodId == periodId &&
                                                    x.ClientCompanyId == clientId &&
                                                    ( x.JobCreatedID1 == null ||
                                                    ( x.JobCreatedID2 == null && x.SeasonId == (int)EasyLink.Enum.Season.WinterAndSummer ) )
                                              ).Take(_jobBatchSize).ToList();
                                

                                // Each period is posted separately, and its errors are copied into
                                // the overall dto before the next period starts.
                                DTO.Base dtojt = await processTemplates(jobTemplatesToProcess, clientId, periodId, requestModel);
                                _dtoMapper.mapErrors(dtojt, dto);
                            }
                        }
                    }
                }

                // Same client loop and template filter as the first pass, applied to the periods
                // the service reports as past their run date.
                periodResult = _jtpUS.getPeriodsToProcessPostRunDate();

                if (periodResult.status)
                {
                    if (periodResult.periods.Count > 0)
                    {
                        foreach (Int32 clientId in _clientsToProcess)
                        {
                            foreach (int periodId in periodResult.periods)
                            {
                                List<EasyLink.Core.DomainModel.JobTemplate> jobTemplatesToProcess =
                                    _jtES
                                        .GetQueryNoTracking()
                                        .Where(x => x.PeriodId == periodId &&
                                                    x.ClientCompanyId == clientId &&
                                                    ( x.JobCreatedID1 == null ||
                                                    ( x.JobCreatedID2 == null && x.SeasonId == (int)EasyLink.Enum.Season.WinterAndSummer ) )
                                              ).Take(_jobBatchSize).ToList();

                                
                                DTO.Base dtojt = await processTemplates(jobTemplatesToProcess, clientId, periodId, requestModel);
                                _dtoMapper.mapErrors(dtojt, dto);
                            }
                        }
                    }
                }


            }

            // Status reflects the error messages collected, failed commits of job IDs included.
            dto.Status = dto.ErrorMessages.Count == 0;
            return new LANTEVIA.Libraries.Results.Result<DTO.Base>().SetReturnValue(dto);
        }

        /// <summary>
        /// Returns Status true without calling the API when the batch has no jobs, which happens
        /// with no templates or when every template's location is missing. Location errors added
        /// while building the batch remain in the returned dto either way.
        /// </summary>
        private async Task<DTO.Base> processTemplates(List<EasyLink.Core.DomainModel.JobTemplate> jobTemplatesToProcess, int clientId, int periodId, TokenModel requestModel)
        {
            DTO.Base dto = new DTO.Base();

            //---Create job request model --------------------
            ScheduledJobBatchModel jobBatchRequestModel = getBatchRequestModel(jobTemplatesToProcess, clientId, periodId, dto);
            //---Create job request model --------------------

            if (jobBatchRequestModel.jobs.Count > 0)
            {
                // The caller's application ID, token and user are copied onto the batch, and the
                // application ID is also passed to postContent on its own.
                jobBatchRequestModel.ApplicationID = requestModel.ApplicationID;
                jobBatchRequestModel.Token = requestModel.Token;
                jobBatchRequestModel.UserId = requestModel.UserId;

                //---Call the API to process the templates --------
                DTO.Base dtoSJ = await _internalServiceClientHelper.postContent(jobBatchRequestModel, _request, jobBatchRequestModel.ApplicationID, "api/HomeSchedule/AddBatch").ConfigureAwait(false);

                if (dtoSJ.Status)
                {
                    // The job results are read from the first return object's value, converted to
                    // a string and parsed as JSON into JobTemplateCreateResult.
                    JobTemplateCreateResult dtoRes = JsonConvert.DeserializeObject<JobTemplateCreateResult>
                             ( dtoSJ.ReturnObjects.FirstOrDefault().Value.ToString() );
                    // A failed commit adds an error, so it shows up in the errors the caller merges.
                    dto.Status = processJobResults(dtoRes);
                    if (!dto.Status)
                        dto.ErrorMessages["Job Save Error"] = "The created job IDs could not be saved for period " + periodId;
                }
                else
                {
                    // When the API call fails, its errors are copied over and no template is
                    // updated.
                    _dtoMapper.mapErrors(dtoSJ, dto);
                }
                //---Call the API to process the templates --------
            }
            else
            {
                dto.Status = true;
            }

            return dto;
        }

        /// <summary>
        /// Builds one job entry for visit 1 of every template that has a matching location, plus a
        /// visit 2 entry for WinterAndSummer templates. A template picked only because visit 2
        /// lacks a job still gets a visit 1 entry, which carries its existing JobCreatedID1 as
        /// jobID.
        /// </summary>
        private ScheduledJobBatchModel getBatchRequestModel(List<EasyLink.Core.DomainModel.JobTemplate> templates, int clientId, int periodId, DTO.Base dto)
        {

            ScheduledJobBatchModel scheduledJobBatchModel = new ScheduledJobBatchModel();
            // Loads every client company location, not only those of clientId, once per call, and
            // matches them to templates by ID in memory.
            var centres = _ccLocationReader.Query().List().Select(x => new { x.ID, x.Address, x.CentreManager, x.EmailAddress, x.Phone, x.CentreCode, x.Postcode, x.SuburbId }).ToList();
            string jobPrefix = "G8";

            foreach (EasyLink.Core.DomainModel.JobTemplate jt in templates)
            {
                // When more than one location shares the ID, FirstOrDefault takes the first one.
                var centre = centres.Where(x => x.ID == jt.LocationId).FirstOrDefault();
                if (centre != null)
                {

                    AppointmentModel appVisit1 = new AppointmentModel();
                    // With no DateOfVisit1, the appointment keeps its default date.
                    if (jt.DateOfVisit1 != null)
                    {
                        appVisit1.AppointmentDate = jt.DateOfVisit1.Value;
                    }

                    // Contact and site phone fields all take the location phone, or "Unknown" when
                    // it is null or empty. Job_No is the prefix, the centre code, the period
                    // padded to five digits, then the visit number. For example, centre code ABC
                    // in period 37 gives G8ABC0003701, and template ID 512 gives ExternalJobID
                    // 51201.
                    scheduledJobBatchModel.jobs.Add(new ScheduledJobModel
                    {
                        Appointment = appVisit1,
                        ClientCompanyID = jt.ClientCompanyId,
                        CustomerContactEmail = centre.EmailAddress,
                        CustomerContactName = centre.CentreManager,
                        CustomerContactPhone = !string.IsNullOrEmpty(centre.Phone)? centre.Phone : "Unknown",
                        CustomerContactMobile = !string.IsNullOrEmpty(centre.Phone) ? centre.Phone : "Unknown",
                        Job_No = jobPrefix + centre.CentreCode + periodId.ToString("00000") + "01",
                        ExternalJobID = jt.ID.ToString() + "01",
                        Postcode = centre.Postcode,
                        SuburbID = centre.SuburbId,
                        SiteContactName = centre.CentreManager,
                        SiteContactEmail = centre.EmailAddress,
                        SiteContactPhone = !string.IsNullOrEmpty(centre.Phone) ? centre.Phone : "Unknown",
                        SiteContactMobile = !string.IsNullOrEmpty(centre.Phone) ? centre.Phone : "Unknown",
                        StreetAddress = centre.Address,
                        JobTypeID = jt.JobTypeId,
                        SourceID = JobCreationSource.MenuDALDEFEN,
                        vendorCompanyId = jt.ContractorIdVisit1.Value,
                        templateID = jt.ID,
                        sequenceID = 1,
                        jobID = jt.JobCreatedID1
                    });

                    // Only WinterAndSummer templates get a second visit. Its Job_No and
                    // ExternalJobID end in 02, and it uses ContractorIdVisit2 and JobCreatedID2.
                    if ( jt.SeasonId == (int)EasyLink.Enum.Season.WinterAndSummer )
                    {
                        // A missing DateOfVisit2 leaves the appointment date at its default, as
                        // for visit 1.
                        AppointmentModel appVisit2 = new AppointmentModel();
                        if (jt.DateOfVisit2 != null)
                        {
                            appVisit2.AppointmentDate = jt.DateOfVisit2.Value;
                        }

                        scheduledJobBatchModel.jobs.Add(new ScheduledJobModel
                        {
                            Appointment = appVisit2,
                            ClientCompanyID = jt.ClientCompanyId,
                            CustomerContactEmail = centre.EmailAddress,
                            CustomerContactName = centre.CentreManager,
                            CustomerContactPhone = !string.IsNullOrEmpty(centre.Phone) ? centre.Phone : "Unknown",
                            CustomerContactMobile = !string.IsNullOrEmpty(centre.Phone) ? centre.Phone : "Unknown",
                            Job_No = jobPrefix + centre.CentreCode + periodId.ToString("00000") + "02",
                            ExternalJobID = jt.ID.ToString() + "02",
                            Postcode = centre.Postcode,
                            SuburbID = centre.SuburbId,
                            SiteContactName = centre.CentreManager,
                            SiteContactEmail = centre.EmailAddress,
                            SiteContactPhone = !string.IsNullOrEmpty(centre.Phone) ? centre.Phone : "Unknown",
                            SiteContactMobile = !string.IsNullOrEmpty(centre.Phone) ? centre.Phone : "Unknown",
                            StreetAddress = centre.Address,
                            JobTypeID = jt.JobTypeId,
                            SourceID = JobCreationSource.MenuDALDEFEN,
                            vendorCompanyId = jt.ContractorIdVisit2.Value,
                            templateID = jt.ID,
                            sequenceID = 2,
                            jobID = jt.JobCreatedID2
                        });
                    }

                }
                else
                {
                    // A template whose LocationId matches no location is left out of the batch
                    // and reported, so it does not stop the templates queued with it.
                    dto.ErrorMessages["Location Error " + jt.ID] = "CreatorTS, getBatchRequestModel, location null";
                }

            }
            return scheduledJobBatchModel;
        }

        /// <summary>
        /// Applies each returned item through updateJobData, stamped with the current time, and
        /// commits after each item. A failed commit does not stop the loop, so items committed
        /// before and after it stay saved. For example, with three items where the second commit
        /// fails, the first and third are kept and the method returns false. An empty result list
        /// returns true.
        /// </summary>
        private bool processJobResults(JobTemplateCreateResult dtoRes)
        {
            bool Status = true;
            foreach (JobTemplateCreateResultItem jtI in dtoRes.resultItems)
            {
                _jtUS.updateJobData(jtI, DateTime.Now); 
                // Committing per item means one failed save cannot roll back the job IDs already
                // recorded for earlier items.
                bool res = _core_UnitOfWork.Commit().Succeed;
                Status &= res;
            }
            return Status;
        }


    }
}
