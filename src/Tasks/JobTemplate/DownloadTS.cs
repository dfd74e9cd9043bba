/*
 * Builds job template Excel workbooks for a client company and period, records each build as a
 * download entry, lists recent downloads and serves a download's stored error file. The three
 * constructors either take every collaborator already built or construct readers, repositories and
 * services from three connection strings through initilialise. GetTemplate collects workbook
 * inputs through getProviderSettings, builds the workbook, then adds a download record via _jtdES
 * and commits it through _jtWriter's unit of work. GetDownloads and GetTemplateFile read those
 * records back and deserialize their stored settings JSON into a TemplateModel, which _jtReqUS
 * turns into display names.
 */
using EasyLink.Client.DomainModel;
using EasyLink.Core.Contracts.Request;
using EasyLink.Core.CQRS;
using EasyLink.Core.DomainModel;
using EasyLink.Core.DTO;
using EasyLink.Core.DTO.JobTemplate;
using EasyLink.Core.Excel.Providers;
using EasyLink.Core.Repositories;
using EasyLink.Core.Repositories.CQRS;
using EasyLink.Core.ServiceLayer.Entities;
using EasyLink.Core.ServiceLayer.UtilityServices;
using EasyLink.Doc.DomainModel;
using EasyLink.Meta.CodeDebt;
using LANTEVIA.Libraries.Results;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using JobTemplateDownload = EasyLink.Core.DTO.JobTemplate.JobTemplateDownload;

namespace EasyLink.Core.ServiceLayer.Tasks.JobTemplate
{
    public class DownloadTS: BaseTS, IDownloadTS
    {
        private IReader<ClientCompanyLocation> _ccLocationReader;
        private IWriter<DomainModel.JobTemplateDownload> _jtWriter;
        private IReader<JobTemplatePeriod> _jtpReader;
        private IReader<MenuDALDEFENJobType> _jtypeReader;
        private IReader<ClientCompany> _ccReader;
        private IReader<ReportFile> _rfReader;
        private IJobTemplateDownloadES _jtdES;
        private IJobTemplateES _jtES;
        private IJobTemplateUS _jtUS;
        private IJobTemplateRequestUS _jtReqUS;
        private IReportFileUS _rfUS;
        private IAuthorizationUS _authUS;
        private Services.IContractorService _conService;
        private string _EasyLinkCoreConnectionString;
        private string _EasyLinkClientConnectionString;
        private string _EasyLinkDocConnectionString;
        /// <summary>
        /// Replaced with a new provider on every GetTemplate call, so it only holds the provider
        /// from the most recent build.
        /// </summary>
        private IWorkBookProvider _jtProvider;
        private VendorList _vendorLister;
        private EasyLink.Core.Repository.IRepository<DomainModel.JobTemplateDownload> _jtdRepo;
        private EasyLink.Core.Repository.IRepository<DomainModel.JobTemplate> _jtRepo;
        /// <summary>
        /// Upper bound on how many download records GetDownloads requests from _jtdES.
        /// </summary>
        private readonly int _maxDownloadsToReturn = 20;


        /// <summary>
        /// Fully injected path: connection strings, _vendorLister, _jtdRepo and _jtRepo stay unset
        /// here, and the public methods below only use the injected collaborators.
        /// </summary>
        public DownloadTS(
                IReader<ClientCompanyLocation> ccLocationReader,
                IWriter<DomainModel.JobTemplateDownload> jtWriter,
                IJobTemplateDownloadES jtdES,
                IJobTemplateES jtES,
                IReader<JobTemplatePeriod> jtpReader,
                IReader<MenuDALDEFENJobType> jtypeReader,
                IReader<ClientCompany> ccReader,
                IJobTemplateUS jtUS,
                IJobTemplateRequestUS jtReqUS,
                IReader<ReportFile> rfReader,
                IReportFileUS rfUS,
                IAuthorizationUS authUS,
                Services.IContractorService conService
                ) : base(authUS) 
        {
            _ccLocationReader = ccLocationReader;
            _jtWriter = jtWriter;
            _jtdES = jtdES;
            _jtES = jtES;
            _jtpReader = jtpReader;
            _jtypeReader = jtypeReader;
            _ccReader = ccReader;
            _jtUS = jtUS;
            _jtReqUS = jtReqUS;
            _rfUS = rfUS;
            _rfReader = rfReader;
            _conService = conService;

            // Kept locally as well as handed to the base class.
            _authUS = authUS;
        }

        public DownloadTS(
                string EasyLinkCoreConnectionString,
                string EasyLinkClientConnectionString,
                string EasyLinkDocConnectionString,
            IAuthorizationUS authUS
            ) : base(authUS) 
        {
            _authUS = authUS;
            initilialise(EasyLinkCoreConnectionString,  EasyLinkClientConnectionString,  EasyLinkDocConnectionString);
        }

        /// <summary>
        /// Unlike the other constructors, this one passes the core connection string to the base
        /// instead of an authorization service, and _authUS is left unset.
        /// </summary>
        public DownloadTS(
                string EasyLinkCoreConnectionString,
                string EasyLinkClientConnectionString,
                string EasyLinkDocConnectionString
                ) : base(EasyLinkCoreConnectionString)
        {
            initilialise(EasyLinkCoreConnectionString, EasyLinkClientConnectionString, EasyLinkDocConnectionString);
        }

        private void initilialise(
                string EasyLinkCoreConnectionString,
                string EasyLinkClientConnectionString,
                string EasyLinkDocConnectionString
               )
        {
            _EasyLinkCoreConnectionString = EasyLinkCoreConnectionString;
            _EasyLinkClientConnectionString = EasyLinkClientConnectionString;
            _EasyLinkDocConnectionString = EasyLinkDocConnectionString;
            // One unit of work per database; every Core reader, writer and repository below shares
            // cUoW, so committing _jtWriter.UnitOfWork in GetTemplate commits through that same
            // shared unit.
            CoreUnitOfWork cUoW = new CoreUnitOfWork(_EasyLinkCoreConnectionString);
            EasyLink.Client.Repositories.ClientUnitOfWork uow = new EasyLink.Client.Repositories.ClientUnitOfWork(_EasyLinkClientConnectionString);
            EasyLink.Doc.Repositories.DocUnitOfWork docUoW = new EasyLink.Doc.Repositories.DocUnitOfWork(_EasyLinkDocConnectionString);

            // The contractor service receives the connection strings directly rather than any unit
            // of work created here.
            _conService = new Services.ContractorService(_EasyLinkClientConnectionString, _EasyLinkCoreConnectionString);

            _ccLocationReader = new EasyLink.Client.Repositories.CQRS.Reader<ClientCompanyLocation>(new EasyLink.Client.Repositories.Repository<ClientCompanyLocation>(uow));
            _jtpReader = new EasyLink.Core.Repositories.CQRS.Reader<JobTemplatePeriod>(new Repository<JobTemplatePeriod>(cUoW));
            _jtWriter = new EasyLink.Core.Repositories.CQRS.Writer<DomainModel.JobTemplateDownload>(new Repository<DomainModel.JobTemplateDownload>(cUoW));
            _jtypeReader = new EasyLink.Core.Repositories.CQRS.Reader<MenuDALDEFENJobType>(new Repository<MenuDALDEFENJobType>(cUoW));
            _ccReader = new EasyLink.Core.Repositories.CQRS.Reader<ClientCompany>(new Repository<ClientCompany>(cUoW));
            _rfReader = new EasyLink.Doc.Repositories.CQRS.Reader<ReportFile>(new EasyLink.Doc.Repositories.Repository<ReportFile>(docUoW));


            _vendorLister = new VendorList();
            _jtdRepo = new Repository<DomainModel.JobTemplateDownload>(cUoW);
            _jtRepo = new Repository<DomainModel.JobTemplate>(cUoW);
            // Order matters: the entity services need the repositories above, and _jtUS needs
            // _jtES.
            _jtdES = new JobTemplateDownloadES(_jtdRepo);
            _jtES = new JobTemplateES(_jtRepo);
            _jtUS = new JobTemplateUS(_jtES);

            // Must come after _ccReader and _jtpReader are assigned, since it is built from them.
            _jtReqUS = new JobTemplateRequestUS(_ccReader, _jtpReader);
            _rfUS = new EasyLink.Core.ServiceLayer.UtilityServices.ReportFileUS(_rfReader);
        }

        /// <summary>
        /// Always returns a result wrapping jtd; success or failure is carried by jtd.Status and
        /// jtd.ErrorMessages rather than by the result object.
        /// </summary>
        public IResult<JobTemplateDownload> GetTemplate(TemplateModel requestModel)
        {
            JobTemplateDownload jtd = new JobTemplateDownload();
            var settings = getProviderSettings(requestModel);
            _jtProvider = new EasyLink.Core.Excel.Providers.JobTemplate(settings);
            WorkBookResult res = _jtProvider.Build();

            if (res.status)
            {
                jtd.bytes = res.bytes;
                // Example: client "North Site", period "Term A" and ContractorId 7 give
                // "jobTemplate_North_SiteTerm_Av7"; a ContractorId of zero or less drops the "v"
                // suffix, and every space becomes an underscore.
                jtd.fileName = ("jobTemplate_" + settings.clientCompanyName + settings.periodName + (requestModel.ContractorId > 0 ? "v" + requestModel.ContractorId : "")).Replace(' ', '_');
                // Uses the guid from settings so the stored download record carries the same guid
                // that was given to the workbook provider.
                var dl = _jtdES.Add(settings.guid, requestModel);
                _jtWriter.Add(dl);
                // Status is true only when the commit reports a Return above zero.
                jtd.Status = _jtWriter.UnitOfWork.Commit().Return > 0;
            }
            else
            {
                // When the build fails no download record is written and Status is not set.
                jtd.ErrorMessages.Add("Download Error", "Nothing was generated");
            }

            return new LANTEVIA.Libraries.Results.Result<JobTemplateDownload>().SetReturnValue(jtd);
        }

        /// <summary>
        /// When authorize fails, returns an empty list instead of an error.
        /// </summary>
        public IListResult<DownloadDTO> GetDownloads(TemplateListModel requestModel)
        {
            ListResult<DownloadDTO> r = new ListResult<DownloadDTO>();
            r.Return = new List<DownloadDTO>();
            if (authorize(new List<int>(), requestModel))
            {
                var downloadList = _jtdES.GetListAsNoTracking(_maxDownloadsToReturn);

                foreach (var dl in downloadList)
                {
                    // Stays as an empty unpack result when a record has no settings, so client and
                    // period names in the DTO come from an unpopulated object.
                    TemplateRequestUnpackResult unpacked = new TemplateRequestUnpackResult();

                    if (!String.IsNullOrEmpty(dl.settings))
                    {
                        TemplateModel tm = JsonConvert.DeserializeObject<TemplateModel>(dl.settings);
                        unpacked = _jtReqUS.unpackTemplateRequest(tm);
                    }

                    // A record without a User shows "Unknown" as the inserter, and the status id
                    // is turned into text by _jtUS.
                    r.Return.Add(
                            new DownloadDTO
                            {
                                Id = dl.ID,
                                InsertedDate = dl.InsertedByDate,
                                ClientCompanyName = unpacked.clientCompanyName,
                                guid = dl.Guid.ToString(),
                                InsertedByName = dl.User != null ? dl.User.FirstName + " " + dl.User.LastName : "Unknown",
                                PeriodName = unpacked.periodName,
                                StatusName = _jtUS.getDownloadStatusDescription(dl.StatusId)
                               });
                }
            }

            return r;
        }

        /// <summary>
        /// Gathers everything the workbook provider needs: the client company's locations, the
        /// target period, existing job templates with their source period, the selected job types,
        /// the company name and the contractor list.
        /// </summary>
        private EasyLink.Core.Excel.Providers.JobTemplate.settings getProviderSettings(Core.Contracts.Request.TemplateModel requestModel)
        {
            IList<ClientCompanyLocation> locations = _ccLocationReader.Query().Filter(x => x.ClientCompanyId == requestModel.ClientCompanyId).List();
            JobTemplatePeriod period = _jtpReader.Query().Filter(x => x.ID == requestModel.PeriodId).Single();
            JobTemplateUSResult jtu = _jtUS.getJobTemplates(requestModel.PeriodId, requestModel.ClientCompanyId);
            // Only job types whose IDs appear in requestModel.JobTypes are kept, each reduced to
            // an (ID, Description) tuple.
            var jobTypes = _jtypeReader.Query().Filter(x => requestModel.JobTypes.Contains(x.ID)).List().Select(x =>
                                                    new Tuple<int, string>(x.ID, x.Description)).ToList();
            string clientCompanyName = _ccReader.Query().Filter(x => x.ID == requestModel.ClientCompanyId).Single().Name;
            // A fresh guid for each request; GetTemplate reuses it for the download record.
            Guid guid = Guid.NewGuid();

            EasyLink.Core.Excel.Providers.JobTemplate.settings settings = new EasyLink.Core.Excel.Providers.JobTemplate.settings
            {
                locations = locations,
                vendorList = _conService.GetTupleByClient(requestModel),
                guid = guid,
                templateModel = requestModel,
                periodName = period.Description,
                jobTemplates = jtu.jobTemplates,
                jobTypeList = jobTypes,
                clientCompanyName = clientCompanyName,
                targetPeriod = period,
                sourcePeriod = jtu.sourcePeriod
            };
            return settings;
        }

        /// <summary>
        /// Looks up a download record by Id and returns one of its stored binaries; only TypeId 3,
        /// the errors file, actually fetches anything.
        /// </summary>
        public IResult<JobTemplateDownload> GetTemplateFile(TemplateFileModel requestModel)
        {
            JobTemplateDownload jtd = new JobTemplateDownload();
            var downloadRecord = _jtdES.GetQueryByID(requestModel.Id).FirstOrDefault();

            if (downloadRecord != null)
            {
                WorkBookResult wr = new WorkBookResult();

                switch (requestModel.TypeId)
                {
                    // Types 1 and 2 fetch nothing, leaving wr as freshly constructed.
                    case 1:
                        break;
                    case 2:
                        break;
                    case 3:// errors
                        // A record with no ErrorsBinaryID leaves wr untouched, so the status check
                        // below decides the outcome.
                        if (downloadRecord.ErrorsBinaryID.HasValue)
                        {
                            wr = _rfUS.getFile(downloadRecord.ErrorsBinaryID.Value);
                        }
                        break;
                    // An unknown type adds a file type error but still falls through to the status
                    // check, which may add a second message.
                    default:
                        jtd.ErrorMessages.Add("File Type Error", "Unknown Job Template Binary Type");
                        break;
                }

                if (wr.status)
                {
                    TemplateRequestUnpackResult unpacked = new TemplateRequestUnpackResult();//empty

                    if (!String.IsNullOrEmpty(downloadRecord.settings))
                    {
                        TemplateModel tm = JsonConvert.DeserializeObject<TemplateModel>(downloadRecord.settings);
                        unpacked = _jtReqUS.unpackTemplateRequest(tm);
                    }

                    jtd.bytes = wr.bytes;
                    // Example: client "North Site", period "Term A", contractor "East Crew" give
                    // "jobTemplate_North_SiteTerm_AEast_Crew_Error"; with empty settings the name
                    // is just "jobTemplate__Error".
                    jtd.fileName = ("jobTemplate_" + unpacked.clientCompanyName + unpacked.periodName + unpacked.contractorName + "_Error").Replace(' ', '_');
                    jtd.Status = true;
                }
                else
                {
                    jtd.ErrorMessages.Add("Download Error", "File Not Available");
                }
            }
            else
            {
                // No record matches the requested Id, so no file lookup is attempted.
                jtd.ErrorMessages.Add("Download Error", "Download Not Found");
            }

            return new LANTEVIA.Libraries.Results.Result<JobTemplateDownload>().SetReturnValue(jtd);
        }
    }
}
