/*
 * Accepts an uploaded job template workbook. It authorises the request, validates the file, and
 * finds the JobTemplateDownload whose GUID the validator read from the workbook. It marks that
 * record Complete, stores the uploaded bytes as a ReportFile through the doc writer, links the new
 * file's ID back to the record and commits the core unit of work. The ReportFile is committed
 * first so that its ID exists before the download record is saved. Failures are reported in the
 * result's ErrorMessages and Status, never as exceptions raised by the method itself.
 */
using EasyLink;
using EasyLink.Client.Repositories;
using EasyLink.Core.Contracts.Request;
using EasyLink.Core.CQRS;
using EasyLink.Core.DomainModel;
using EasyLink.Core.DTO.JobTemplate;
using EasyLink.Core.Excel.Validators;
using EasyLink.Core.Repositories;
using EasyLink.Core.ServiceLayer;
using EasyLink.Core.ServiceLayer.Entities;
using EasyLink.Core.ServiceLayer.UtilityServices;
using EasyLink.Doc.DomainModel;
using EasyLink.Doc.Repositories;
using EasyLink.Doc.Repositories.CQRS;
using EasyLink.Enum;
using EasyLink.Mappers;
using LANTEVIA.Libraries.DomainDriven.CQRS;
using LANTEVIA.Libraries.Results;
using JobTemplateDownloadStatus = EasyLink.Enum.JobTemplateDownloadStatus;
using JobTemplateDownload = EasyLink.Core.DomainModel.JobTemplateDownload;
using System;
using System.Collections.Generic;

namespace EasyLink.Core.ServiceLayer.Tasks.JobTemplate
{
    public class UploadTS : BaseTS, IUploadTS
    {
        private string _ZenreRoCoreConnectionString;
        private string _ZenreRoClientConnectionString;
        private string _ZenreRoDocConnectionString;
        /// <summary>
        /// Replaced on every Upload with a validator built for that request's bytes.
        /// </summary>
        private IWorkBookValidator _jtValidator;
        private IJobTemplateDownloadES _jtdES;
        private EasyLink.Core.Repository.IRepository<JobTemplateDownload> _jtdRepo;
        private IWriter<ReportFile> _rfWriter;
        /// <summary>
        /// Must be the unit of work that _jtdES writes through, since only its Commit saves the
        /// status change and UploadBinaryID.
        /// </summary>
        private ICoreUnitOfWork _core_UnitOfWork;
        private IClientUnitOfWork _client_UnitOfWork;
        private IDocUnitOfWork _doc_UnitOfWork;
        private dtoMapper _dtoMapper;

        /// <summary>
        /// The core unit of work is the one that jtdES writes through, so its commit saves the
        /// status change.
        /// </summary>
        public UploadTS(IWriter<ReportFile> rfWriter, IJobTemplateDownloadES jtdES, IAuthorizationUS authUS, ICoreUnitOfWork coreUnitOfWork)
            : base(authUS)
        {
            // With this constructor _jtdRepo, _client_UnitOfWork and _doc_UnitOfWork stay null;
            // the file commit goes through _rfWriter.UnitOfWork instead.
            _core_UnitOfWork = coreUnitOfWork;
            _jtdES = jtdES;
            _rfWriter = rfWriter;
            _dtoMapper = new dtoMapper();
        }

        public UploadTS(string ZenreRoCoreConnectionString, string ZenreRoClientConnectionString, string ZenreRoDocConnectionString, IAuthorizationUS authUS)
            : base(authUS)
        {
            initilialise(ZenreRoCoreConnectionString, ZenreRoClientConnectionString, ZenreRoDocConnectionString);
        }

        public UploadTS(string ZenreRoCoreConnectionString, string ZenreRoClientConnectionString, string ZenreRoDocConnectionString)
            : base(ZenreRoCoreConnectionString)
        {
            initilialise(ZenreRoCoreConnectionString, ZenreRoClientConnectionString, ZenreRoDocConnectionString);
        }

        /// <summary>
        /// Builds the three units of work and wires _jtdRepo and _jtdES onto the core one and
        /// _rfWriter onto the doc one, so core and doc saves commit separately.
        /// </summary>
        private void initilialise(string ZenreRoCoreConnectionString, string ZenreRoClientConnectionString, string ZenreRoDocConnectionString)
        {
            _ZenreRoCoreConnectionString = ZenreRoCoreConnectionString;
            _ZenreRoClientConnectionString = ZenreRoClientConnectionString;
            _ZenreRoDocConnectionString = ZenreRoDocConnectionString;

            _core_UnitOfWork = new CoreUnitOfWork(_ZenreRoCoreConnectionString);
            _client_UnitOfWork = new ClientUnitOfWork(_ZenreRoClientConnectionString);
            _doc_UnitOfWork = new DocUnitOfWork(_ZenreRoDocConnectionString);

            _jtdRepo = new EasyLink.Core.Repositories.Repository<JobTemplateDownload>(_core_UnitOfWork);
            _jtdES = new EasyLink.Core.ServiceLayer.Entities.JobTemplateDownloadES(_jtdRepo);
            _dtoMapper = new dtoMapper();
            _rfWriter = new EasyLink.Doc.Repositories.CQRS.Writer<EasyLink.Doc.DomainModel.ReportFile>(new EasyLink.Doc.Repositories.Repository<EasyLink.Doc.DomainModel.ReportFile>(_doc_UnitOfWork));
        }

        public IResult<JobTemplateUploadResult> Upload(SingleFile requestModel)
        {
            var result = new JobTemplateUploadResult();
            var validationResult = new JobTemplateValidationResult();
            Result<JobTemplateUploadResult> returnResult;

            // When authorisation fails, the default JobTemplateUploadResult is returned without
            // validating or saving anything.
            if (this.authorize(new List<int>(), requestModel))
            {
                //Apply Validator
                var settings = new EasyLink.Core.Excel.Validators.JobTemplate.settings() { bytes = requestModel.bytes, fileName = requestModel.fileName, checkFileName = true };
                _jtValidator = new EasyLink.Core.Excel.Validators.JobTemplate(settings);
                validationResult = _jtValidator.Validate();

                if (validationResult.Status) //whole file validaton passed
                {
                    // One timestamp is used for both the status change and the file's InsertedDate
                    // so the two records match.
                    DateTime sd = DateTime.Now;

                    EasyLink.Core.DomainModel.JobTemplateDownload thisJobTemplateDownload = this._jtdES.GetByGuid(validationResult.guid);
                    if (thisJobTemplateDownload != null)
                    {
                        // This change stays pending in the core unit of work until the commit or
                        // rollback below.
                        _jtdES.updateStatus(thisJobTemplateDownload, JobTemplateDownloadStatus.Complete, sd, requestModel.UserId);

                        EasyLink.Doc.DomainModel.ReportFile thisReportFile = new EasyLink.Doc.DomainModel.ReportFile()
                        {
                            InsertedDate = sd,
                            InsertedBy = requestModel.UserId,
                            ReportData = requestModel.bytes,
                            Status = true
                        };

                        this._rfWriter.Add(thisReportFile);
                        // A commit count above zero is taken to mean the ReportFile row was
                        // written; its ID is read only after this commit.
                        if (this._rfWriter.UnitOfWork.Commit().Return > 0) //BinaryStore was saved
                        {
                            thisJobTemplateDownload.UploadBinaryID = thisReportFile.ID;
                            // Status is true only if the status update and the UploadBinaryID link
                            // commit together.
                            result.Status = _core_UnitOfWork.Commit().Succeed;
                        }
                        else
                        {
                            result.ErrorMessages.Add("Binary Save Error", "The Uploaded file could not be saved to the database");
                            // Discards the pending Complete status so the record is not marked
                            // done without a stored file.
                            _core_UnitOfWork.Rollback();
                        }
                    }
                    else
                    {
                        result.ErrorMessages.Add("Template Ref Error", "The Uploaded Template could not be found");
                        _core_UnitOfWork.Rollback();
                    }
                }
                else
                {
                    //map validation-result errors to result errors
                    _dtoMapper.mapErrors(validationResult, result);
                }
            }

            // The value is always wrapped as a return value; success or failure is read from
            // result.Status and result.ErrorMessages.
            returnResult = new Result<JobTemplateUploadResult>().SetReturnValue(result);
            return returnResult;
        }
    }
}
