/*
 * Validates uploaded job template workbooks, a batch at a time. ValidateBatch logs its progress,
 * checks the caller's token and takes up to _batchSize uploads that are waiting for validation. It
 * marks them Validating and commits. Then, for each upload, it reads the request JSON stored with
 * the upload, loads the workbook and the client's contractors, and runs structural checks and then
 * content checks. Uploads end as Validated or FailedToValidate. On a content failure, the error
 * bytes are saved as a report file in the document database and linked to the upload through
 * ErrorsBinaryID.
 */
using EasyLink.Core.ServiceLayer.Entities;
using EasyLink.Core.Repositories;
using EasyLink.Core.CQRS;
using DomainModel = EasyLink.Core.DomainModel;
using EasyLink.Core.DomainModel;
using EasyLink.Core.DTO;
using EasyLink.Core.DTO.JobTemplate;
using EasyLink.Core.Contracts.Request;
using EasyLink.Core.Excel;
using EasyLink.Core.Excel.Validators;
using EasyLink.Core.ServiceLayer.UtilityServices;
using EasyLink.Core.ServiceLayer;
using EasyLink.Core.ServiceLayer.Services;
using EasyLink.Enum;
using EasyLink.Mappers;

using EasyLink.Meta.CodeDebt;

using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using EasyLink.Doc.Repositories;
using EasyLink.Client.Repositories;
using EasyLink.Core.Repository;
using EasyLink.Doc.DomainModel;
using EasyLink.Core.ServiceLayer.Interfaces;
using Newtonsoft.Json;
using LANTEVIA.Libraries.Results;
using JobTemplateDownload = EasyLink.Core.DomainModel.JobTemplateDownload;

namespace EasyLink.Core.ServiceLayer.Tasks.JobTemplate
{
    public class ValidateTS : BaseTS, IValidateTS
    {
        private string _EasyLinkCoreConnectionString;
        private string _EasyLinkClientConnectionString;
        private string _EasyLinkDocConnectionString;

        /// <summary>
        /// A fresh validator is created for every upload, and it keeps the settings it was built
        /// with.
        /// </summary>
        private IWorkBookValidator _jtValidator;
        private IJobTemplateDownloadES _jtdES;
        private IRepository<JobTemplateDownload> _jtdRepo;
        private CQRS.IReader<ReportFile> _reportReader;
        private CQRS.IReader<ClientCompany> _ccReader;
        private CQRS.IReader<JobTemplatePeriod> _jtpReader;
        /// <summary>
        /// Only initilialise builds this request service, from the ClientCompany and
        /// JobTemplatePeriod readers.
        /// </summary>
        private IJobTemplateRequestUS _jtReqUS;
        private IContractorService _conService;
        private ICoreUnitOfWork _core_UnitOfWork;
        private IDocUnitOfWork _doc_UnitOfWork;
        private dtoMapper _dtoMapper;
        private CQRS.IWriter<ReportFile> _rfWriter;

        private VendorList _vendorLister;
        private ILogService _logService;
        /// <summary>
        /// One shared, mutable instance: ValidateBatch overwrites Message before each log call, so
        /// every log entry reuses it.
        /// </summary>
        private LogParams _logParams;

        private const int _easyLinkCoreServices = 9;
        /// <summary>
        /// Written as DALDEFENApplicationID on every log entry.
        /// </summary>
        private const int _easyLink = 1;

        /// <summary>
        /// How many uploads ValidateBatch asks for at a time; with 1, each call handles at most one
        /// upload.
        /// </summary>
        private int _batchSize = 1;

        /// <summary>
        /// Injected constructor. _vendorLister is not set here, but ValidateBatch does not read it.
        /// The core unit of work is the one that jtdES writes through.
        /// </summary>
        public ValidateTS(IJobTemplateDownloadES jtdES, CQRS.IReader<ReportFile> reportReader, IWriter<ReportFile> rfWriter
                , IAuthorizationUS authUS
                , CQRS.IReader<ClientCompany> ccReader
                , IJobTemplateRequestUS jtReqUS
                , CQRS.IReader<JobTemplatePeriod> jtpReader
                , IContractorService conService, ILogService logService, ICoreUnitOfWork coreUnitOfWork)
            : base(authUS)
        {
            _core_UnitOfWork = coreUnitOfWork;
            _reportReader = reportReader;
            _jtdES = jtdES;
            _rfWriter = rfWriter;
            _conService = conService;
            _jtReqUS = jtReqUS;
            _ccReader = ccReader;
            _jtpReader = jtpReader;
            _logService = logService;
            _dtoMapper = new dtoMapper();
            _logParams = new LogParams
                {
                    AuthenticationError = false
                    ,
                    DALDEFENApplicationID = _easyLink
                };
        }

        //mvc test constructor
        public ValidateTS(string EasyLinkCoreConnectionString, string EasyLinkClientConnectionString
                , string EasyLinkDocConnectionString
                , IAuthorizationUS authUS)
            : base(authUS)
        {
            initilialise(EasyLinkCoreConnectionString, EasyLinkClientConnectionString, EasyLinkDocConnectionString);
        }

        //unit test console constructor
        public ValidateTS(string EasyLinkCoreConnectionString, string EasyLinkClientConnectionString, string EasyLinkDocConnectionString)
            : base(EasyLinkCoreConnectionString)
        {
            initilialise(EasyLinkCoreConnectionString, EasyLinkClientConnectionString, EasyLinkDocConnectionString);
        }

        /// <summary>
        /// Builds the services from the connection strings. ContractorService is given both the
        /// client and the core strings. The ClientCompany and JobTemplatePeriod readers read the
        /// core database through the core unit of work, and the download repository writes through
        /// that same unit of work.
        /// </summary>
        private void initilialise(string EasyLinkCoreConnectionString, string EasyLinkClientConnectionString, string EasyLinkDocConnectionString)
        {
            _EasyLinkCoreConnectionString = EasyLinkCoreConnectionString;
            _EasyLinkClientConnectionString = EasyLinkClientConnectionString;
            _EasyLinkDocConnectionString = EasyLinkDocConnectionString;

            _core_UnitOfWork = new CoreUnitOfWork(_EasyLinkCoreConnectionString);
            _doc_UnitOfWork = new DocUnitOfWork(_EasyLinkDocConnectionString);
            _logService = new LogService(_EasyLinkCoreConnectionString);
            _logParams = new LogParams
            {
                AuthenticationError = false
                ,
                DALDEFENApplicationID = _easyLink
            };
            _conService = new ContractorService(_EasyLinkClientConnectionString, _EasyLinkCoreConnectionString);
            var cUnitOfWork = new ClientUnitOfWork(_EasyLinkClientConnectionString);
            _jtdRepo = new EasyLink.Core.Repositories.Repository<JobTemplateDownload>(_core_UnitOfWork);

            _jtdES = new JobTemplateDownloadES(_jtdRepo);
            // Workbooks are read from the document database, and error files are written back to
            // it, each through its own repository over the same document unit of work.
            _reportReader = new EasyLink.Doc.Repositories.CQRS.Reader<ReportFile>(new EasyLink.Doc.Repositories.Repository<ReportFile>(_doc_UnitOfWork));
            _ccReader = new EasyLink.Core.Repositories.CQRS.Reader<ClientCompany>(new EasyLink.Core.Repositories.Repository<ClientCompany>(_core_UnitOfWork));
            _jtpReader = new EasyLink.Core.Repositories.CQRS.Reader<JobTemplatePeriod>(new EasyLink.Core.Repositories.Repository<JobTemplatePeriod>(_core_UnitOfWork));
            _rfWriter = new EasyLink.Doc.Repositories.CQRS.Writer<ReportFile>(new EasyLink.Doc.Repositories.Repository<ReportFile>(_doc_UnitOfWork));
            _jtReqUS = new JobTemplateRequestUS(_ccReader, _jtpReader);

            _dtoMapper = new dtoMapper();
            _vendorLister = new VendorList();
            _logParams = new LogParams
                {
                    AuthenticationError = false
                    ,
                    DALDEFENApplicationID = _easyLink
                };
        }

        /// <summary>
        /// Returns a Result wrapping a Base DTO. Status is true when no upload was waiting, or when
        /// the final commit succeeded. It is left unset when authorisation fails or the Validating
        /// commit fails. An error message is added only when an error file cannot be stored; any
        /// other failure shows only in that upload's status.
        /// </summary>
        public async Task<LANTEVIA.Libraries.Results.IResult<EasyLink.Core.DTO.Base>> ValidateBatch(TokenModel requestModel)
        {
            Core.DTO.Base dto = new Core.DTO.Base();
            JobTemplateValidationResult dtoVal = new JobTemplateValidationResult();
            JobTemplateValidationResult dtoValCon = new JobTemplateValidationResult();
            // Logging starts before authorisation, so an entry is written even for a call that is
            // then refused.
            _logParams.Message = "Starting ValidateBatch - Auth";
            _logService.directLog(_logParams);
            if (authorize(new List<int>(), requestModel))
            {
                _logParams.Message = "Finish  ValidateBatch - Auth";
                _logService.directLog(_logParams);
                IList<JobTemplateDownload> uploadsToValidate = _jtdES.GetUploadsToValidate(_batchSize);
                _logParams.Message = "Finish  ValidateBatch - GetUploadsToValidate";
                _logService.directLog(_logParams);
                // This timestamp is used for every Validating update, and also as InsertedDate for
                // any error file saved in this batch.
                DateTime trDate = DateTime.Now;
                if (uploadsToValidate.Count > 0)
                {
                    foreach (JobTemplateDownload dl in uploadsToValidate)
                    {
                        _jtdES.updateStatus(dl, EasyLink.Enum.JobTemplateDownloadStatus.Validating, trDate, requestModel.UserId);
                    }
                    // Storing the Validating statuses comes before any workbook is read; if this
                    // commit fails, no upload in the batch is validated.
                    LANTEVIA.Libraries.Results.IResult<int> commit = _core_UnitOfWork.Commit();
                    if (commit.Succeed)
                    {
                        foreach (JobTemplateDownload dl in uploadsToValidate)
                        {
                            var req = new TemplateModel();
                            // settings holds the JSON request the upload was made with;
                            // ClientCompanyId picks the contractors to check against. An upload
                            // without it fails validation.
                            if (!string.IsNullOrEmpty(dl.settings))
                            {
                                // The request stored with the upload decides which client
                                // company's contractors the workbook is checked against.
                                req = JsonConvert.DeserializeObject<TemplateModel>(dl.settings);
                            }
                            else
                            {
                                _jtdES.updateStatus(dl, EasyLink.Enum.JobTemplateDownloadStatus.FailedToValidate, DateTime.Now, requestModel.UserId);
                                // continue skips reading the workbook; the FailedToValidate status
                                // goes to the database with the final core commit.
                                continue;
                            }
                            
                            // Vendors here are the contractors of the request's client company,
                            // unlike ProcessTS, which uses the fixed vendor list.
                            EasyLink.Core.Excel.Validators.JobTemplate.settings jtSettings = new EasyLink.Core.Excel.Validators.JobTemplate.settings
                            {
                                bytes = _reportReader.GetById(dl.UploadBinaryID.Value).ReportData
                                ,
                                checkFileName = false
                                ,
                                vendors = _conService.GetTupleByClient(req.ClientCompanyId)
                            };

                            _jtValidator = new EasyLink.Core.Excel.Validators.JobTemplate(jtSettings);
                            dtoVal = _jtValidator.Validate();
                            // Content checks run only after the structural Validate passes; an
                            // upload is Validated only when both checks pass.
                            if (dtoVal.Status)
                            {
                                dtoValCon = _jtValidator.ValidateContent();
                                if (dtoValCon.Status)
                                {
                                    _jtdES.updateStatus(dl, EasyLink.Enum.JobTemplateDownloadStatus.Validated, DateTime.Now, requestModel.UserId);
                                }
                                else
                                {
                                    _jtdES.updateStatus(dl, EasyLink.Enum.JobTemplateDownloadStatus.FailedToValidate, DateTime.Now, requestModel.UserId);
                                    // The validator leaves its error workbook in
                                    // jtSettings.errorBytes. That workbook is stored as a new
                                    // active report file, stamped with the batch time and the
                                    // user.
                                    ReportFile newBinary = new ReportFile
                                    {
                                        InsertedDate = trDate
                                        ,
                                        InsertedBy = requestModel.UserId
                                        ,
                                        ReportData = jtSettings.errorBytes
                                        ,
                                        Status = true
                                    };
                                    _rfWriter.Add(newBinary);
                                    // The document unit of work is committed on its own, straight
                                    // away, so that newBinary has its ID before the upload is
                                    // linked to it. Return is compared with zero, so a commit
                                    // reporting no affected rows counts as a failed save.
                                    if (_rfWriter.UnitOfWork.Commit().Return > 0)
                                    {
                                        // The link is set on dl and is committed with the core
                                        // unit of work at the end of the batch.
                                        dl.ErrorsBinaryID = newBinary.ID;
                                    }
                                    else
                                    {
                                        dto.ErrorMessages.Add("Binary Save Error", "The Validated file could not be saved to the database");
                                        // On a failed save, the message is added and the core unit
                                        // of work is rolled back, and then the loop moves on to
                                        // the next upload.
                                        _core_UnitOfWork.Rollback();
                                    }
                                }
                                dtoVal.Status = dtoValCon.Status;
                            }
                            else
                            {
                                _jtdES.updateStatus(dl, EasyLink.Enum.JobTemplateDownloadStatus.FailedToValidate, DateTime.Now, requestModel.UserId);
                            }
                        }
                        // The returned Status depends only on this last commit, not on how many
                        // uploads passed.
                        dto.Status = _core_UnitOfWork.Commit().Succeed;
                    }
                    else
                    {
                        // Only this failure path is logged through Log; the returned Status is
                        // left unset.
                        _logParams.Message = "Finish  ValidateBatch - commit failure";
                        _logService.Log(_logParams);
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
