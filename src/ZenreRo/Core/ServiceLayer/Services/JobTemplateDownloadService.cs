namespace ZenreRo.Core.ServiceLayer.Services
{
    /// <summary>
    /// Has no members beyond an empty constructor.
    /// </summary>
    public class JobTemplateDownloadService : ZenreRo.Core.ServiceLayer.Interfaces.IJobTemplateDownloadService
    {
        public JobTemplateDownloadService()
        {
        }
    }
}
