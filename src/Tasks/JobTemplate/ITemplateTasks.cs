/*
 * Declares the task contracts of the job template flow: downloading a built workbook or an earlier
 * file, listing downloads, uploading one file, and validating, processing and creating batches.
 */
using System.Threading.Tasks;
using EasyLink.Core.Contracts.Request;
using EasyLink.Core.DTO;
using EasyLink.Core.DTO.JobTemplate;
using LANTEVIA.Libraries.Results;

namespace EasyLink.Core.ServiceLayer.Tasks.JobTemplate
{
    /// <summary>
    /// Builds job template workbooks and hands back the files of earlier downloads.
    /// </summary>
    public interface IDownloadTS
    {
        IResult<JobTemplateDownload> GetTemplate(TemplateModel requestModel);
        IListResult<DownloadDTO> GetDownloads(TemplateListModel requestModel);
        IResult<JobTemplateDownload> GetTemplateFile(TemplateFileModel requestModel);
    }

    public interface IUploadTS
    {
        IResult<JobTemplateUploadResult> Upload(SingleFile requestModel);
    }

    public interface IValidateTS
    {
        /// <summary>
        /// The batch steps run asynchronously on a token request and report only a Base result,
        /// with no payload.
        /// </summary>
        Task<IResult<Base>> ValidateBatch(TokenModel requestModel);
    }

    public interface IProcessTS
    {
        Task<IResult<Base>> ProcessBatch(TokenModel requestModel);
    }

    public interface ICreatorTS
    {
        Task<IResult<Base>> CreateBatch(TokenModel requestModel);
    }
}
