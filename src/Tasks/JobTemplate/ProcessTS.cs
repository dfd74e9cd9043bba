/*
 * Turns uploaded job template workbooks into job templates, a batch at a time. ProcessBatch checks
 * the caller's token and takes up to _batchSize pending uploads. It marks each one Processing and
 * commits. Then, for each upload, it reads the stored workbook bytes and runs the Excel job
 * template processor with the vendor list, job types and client centre codes, and hands the
 * resulting templates to the batcher. Each upload ends as Processed or FailedToProcess, and a
 * second commit on the core unit of work saves those statuses.
 */
using EasyLink.Core.CQRS;
using EasyLink.Core.DomainModel;
using EasyLink.Mappers;
using EasyLink.Core.DTO;
using EasyLink.Core.DTO.JobTemplate;
using EasyLink.Core.Excel;
using EasyLink.Core.Excel.Processors;
using EasyLink.Core.ServiceLayer.Entities;
using EasyLink.Core.ServiceLayer.UtilityServices;
using EasyLink.Core.Repositories;
using EasyLink.Core.Repository;
using EasyLink.Enum;
using EasyLink.Meta.CodeDebt;

using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using EasyLink.Doc.DomainModel;
using EasyLink.Client.Repositories;
using EasyLink.Doc.Repositories;
using EasyLink.Client.DomainModel;
using LANTEVIA.Libraries.Results;
using JobTemplateDownload = EasyLink.Core.DomainModel.JobTemplateDownload;
using EasyLink.Core.Contracts.Request;
using System;

namespace EasyLink.Core.ServiceLayer.Tasks.JobTemplate
{
    public class ProcessTS : BaseTS, IProcessTS
    {
        private string _EasyLinkCoreConnectionString;
        private string _EasyLinkClientConnectionString;
        private string _EasyLinkDocConnectionString;

        /// <summary>
        /// A new processor is built for every upload in ProcessBatch, so this holds only the
        /// processor of the last upload handled.
        /// </summary>
        private IWorkBookProcessor _jtProcessor;

        private IJobTemplateDownloadES _jtdES;
        private IJobTemplateES _jtES;
        private IJobTemplateBatcherUS _jtbUS;
        private IRepository<JobTemplateDownload> _jtdRepo;
        private IRepository<DomainModel.JobTemplate> _jtRepo;

        private CQRS.IReader<ReportFile> _reportReader;
        private CQRS.IReader<MenuDALDEFENJobType> _jobTypeReader;
        private CQRS.IReader<ClientCompanyLocation> _ccLocationReader;
        private CQRS.IWriter<ReportFile> _rfWriter;

        private ICoreUnitOfWork _core_UnitOfWork;
        private IDocUnitOfWork _doc_UnitOfWork;
        private IClientUnitOfWork _client_UnitOfWork;

        private dtoMapper _dtoMapper;

        private EasyLink.Meta.CodeDebt.VendorList _vendorLister;

        /// <summary>
        /// Pairs of client company location ID and centre code. They are reloaded at the start of
        /// every non-empty batch and passed to each processor.
        /// </summary>
        private List<Tuple<int, string>> _centres;

        /// <summary>
        /// How many uploads ProcessBatch asks for at a time; with 1, each call handles at most one
        /// upload.
        /// </summary>
        private int _batchSize = 1;
        
        /// <summary>
        /// Injected constructor. The core unit of work is the one that jtdES and jtbUS write
        /// through, so its commit saves their changes.
        /// </summary>
        public ProcessTS(IJobTemplateDownloadES jtdES, CQRS.IReader<ReportFile> reportReader, IWriter<ReportFile> rfWriter
                , CQRS.IReader<MenuDALDEFENJobType> jobTypeReader
                , CQRS.IReader<ClientCompanyLocation> ccLocationReader
                , IJobTemplateES jtES , IJobTemplateBatcherUS jtbUS
                , IAuthorizationUS authUS, ICoreUnitOfWork coreUnitOfWork): base(authUS)
        {
            _core_UnitOfWork = coreUnitOfWork;
            _vendorLister = new VendorList();
            _reportReader = reportReader;
            _jtdES = jtdES;
            _rfWriter = rfWriter;
            _jobTypeReader = jobTypeReader;
            _ccLocationReader = ccLocationReader;
            _jtES = jtES;
            _jtbUS = jtbUS; 

            _dtoMapper = new dtoMapper();
        }

        //mvc test constructor
        public ProcessTS(string EasyLinkCoreConnectionString, string EasyLinkClientConnectionString, string EasyLinkDocConnectionString, IAuthorizationUS authUS)
            : base(authUS)
        {
            // This constructor and the next one build their own object graph instead of taking
            // injected services.
            initilialise(EasyLinkCoreConnectionString, EasyLinkClientConnectionString, EasyLinkDocConnectionString);
        }

        //unit test console constructor
        public ProcessTS(string EasyLinkCoreConnectionString, string EasyLinkClientConnectionString, string EasyLinkDocConnectionString)
            : base(EasyLinkCoreConnectionString)
        {
            initilialise(EasyLinkCoreConnectionString, EasyLinkClientConnectionString, EasyLinkDocConnectionString);
        }

        /// <summary>
        /// Creates one unit of work per database, then repositories and readers over them, then the
        /// services on top. The download repository and the job template repository both sit on the
        /// core unit of work, which is the one ProcessBatch commits.
        /// </summary>
        private void initilialise(string EasyLinkCoreConnectionString, string EasyLinkClientConnectionString, string EasyLinkDocConnectionString)
        {
            _EasyLinkCoreConnectionString = EasyLinkCoreConnectionString;
            _EasyLinkClientConnectionString = EasyLinkClientConnectionString;
            _EasyLinkDocConnectionString = EasyLinkDocConnectionString;

            _core_UnitOfWork = new CoreUnitOfWork(_EasyLinkCoreConnectionString);
            _doc_UnitOfWork = new DocUnitOfWork(_EasyLinkDocConnectionString);
            _client_UnitOfWork = new ClientUnitOfWork(_EasyLinkClientConnectionString);

            _jtdRepo = new EasyLink.Core.Repositories.Repository<JobTemplateDownload>(_core_UnitOfWork);
            _jtRepo = new EasyLink.Core.Repositories.Repository<DomainModel.JobTemplate>(_core_UnitOfWork);

            _jtdES = new JobTemplateDownloadES(_jtdRepo);
            _jtES = new JobTemplateES(_jtRepo);

            // The batcher writes through _jtES, which ties its work to the core unit of work
            // above.
            _jtbUS = new JobTemplateBatcherUS(_jtES);
            // Report files come from the document database; uploaded workbooks are read from it by
            // UploadBinaryID.
            _reportReader = new EasyLink.Doc.Repositories.CQRS.Reader<ReportFile>(new EasyLink.Doc.Repositories.Repository<ReportFile>(_doc_UnitOfWork));
            _rfWriter = new EasyLink.Doc.Repositories.CQRS.Writer<ReportFile>(new EasyLink.Doc.Repositories.Repository<ReportFile>(_doc_UnitOfWork));
            _jobTypeReader = new EasyLink.Core.Repositories.CQRS.Reader<MenuDALDEFENJobType>(new EasyLink.Core.Repositories.Repository<MenuDALDEFENJobType>(_core_UnitOfWork));
            // Centre codes come from the client database.
            _ccLocationReader = new EasyLink.Client.Repositories.CQRS.Reader<ClientCompanyLocation>(new EasyLink.Client.Repositories.Repository<ClientCompanyLocation>(_client_UnitOfWork));

            _dtoMapper = new dtoMapper();
            _vendorLister = new VendorList();
        }

        /// <summary>
        /// Returns a Result wrapping a Base DTO. Status is true when there was nothing to do, or
        /// when the final commit succeeded. If authorisation fails, or the first status commit
        /// fails, the DTO comes back without Status being set. A failure on a single upload does
        /// not change Status; it shows only in that upload's stored status.
        /// </summary>
        public async Task<LANTEVIA.Libraries.Results.IResult<EasyLink.Core.DTO.Base>> ProcessBatch(TokenModel requestModel)
        {
            Core.DTO.Base dto = new Core.DTO.Base();
            JobTemplateProcessResult dtoProc = new JobTemplateProcessResult();

            if (authorize(new List<int>(), requestModel))
            {
                IList<JobTemplateDownload> uploadsToprocess = _jtdES.GetUploadsToProcess(_batchSize);
                // One timestamp is shared by every Processing update in the batch; each outcome
                // update later uses the time that upload finished.
                DateTime trDate = DateTime.Now;
                if (uploadsToprocess.Count > 0)
                {
                    // Centres are loaded only when there is work to do, and once per batch rather
                    // than once per upload.
                    _centres = _ccLocationReader.Query().List().Select(x => new Tuple<int, string>(x.ID, x.CentreCode)).ToList();
                    foreach (JobTemplateDownload dl in uploadsToprocess)
                    {
                        _jtdES.updateStatus(dl, EasyLink.Enum.JobTemplateDownloadStatus.Processing, trDate, requestModel.UserId);
                    }
                    // Committing the Processing statuses before any workbook is read stores them
                    // first. If this commit fails, the loop below is skipped and no upload is
                    // processed.
                    LANTEVIA.Libraries.Results.IResult<int> commit = _core_UnitOfWork.Commit();
                    if (commit.Succeed)
                    {
                        foreach (JobTemplateDownload dl in uploadsToprocess)
                        {
                            // UploadBinaryID is nullable, and .Value throws
                            // InvalidOperationException when it has no value. These settings also
                            // turn off the file name check.
                            EasyLink.Core.Excel.Processors.JobTemplate.settings jtSettings = new EasyLink.Core.Excel.Processors.JobTemplate.settings
                            {
                                bytes = _reportReader.GetById(dl.UploadBinaryID.Value).ReportData
                                ,
                                checkFileName = false
                                ,
                                vendors = _vendorLister.get()
                                ,
                                JobTemplateDownload = dl
                                ,
                                jobTypeReader = _jobTypeReader
                                ,
                                centres = _centres
                            };


                            _jtProcessor = new EasyLink.Core.Excel.Processors.JobTemplate(jtSettings);
                            dtoProc = _jtProcessor.Process();
                            // Two gates in a row: the processor must succeed, and then the batcher
                            // must accept its JobTemplates. Failing either marks the upload
                            // FailedToProcess, and the loop goes on to the next upload.
                            if (dtoProc.Status)
                            {
                                JobTemplateBatcherUSResult jtbUSResult = _jtbUS.process(dtoProc.JobTemplates);
                                if (jtbUSResult.status)
                                {
                                    _jtdES.updateStatus(dl, EasyLink.Enum.JobTemplateDownloadStatus.Processed, DateTime.Now, requestModel.UserId);
                                }
                                else
                                {
                                    _jtdES.updateStatus(dl, EasyLink.Enum.JobTemplateDownloadStatus.FailedToProcess, DateTime.Now, requestModel.UserId);
                                }
                            }
                            else
                            {
                                _jtdES.updateStatus(dl, EasyLink.Enum.JobTemplateDownloadStatus.FailedToProcess, DateTime.Now, requestModel.UserId);
                            }
                        }
                        // The second commit saves the outcome statuses together with anything the
                        // batcher staged on the core unit of work; its success alone becomes the
                        // returned Status.
                        dto.Status = _core_UnitOfWork.Commit().Succeed;
                    }
                    else
                    {
                        // could not update status, so can't process, carry on to next one
                    }
                }
                else
                {
                    // nothing to do
                    dto.Status = true;
                }
            }

            // The Result always carries the DTO, even when authorisation failed.
            Result<Core.DTO.Base> result = new Result<Core.DTO.Base>().SetReturnValue(dto);
            return result;
        }
    }
}
