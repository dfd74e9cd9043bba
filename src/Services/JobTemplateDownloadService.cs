/*
 * Implements IJobTemplateDownloadService with only an empty parameterless constructor.
 */
namespace EasyLink.Core.ServiceLayer.Services
{
    public class JobTemplateDownloadService : EasyLink.Core.ServiceLayer.Interfaces.IJobTemplateDownloadService
    {
        public JobTemplateDownloadService()
        {
        }
    }
}
