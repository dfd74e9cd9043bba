namespace EasyLink.Core.ServiceLayer.Interfaces
{
    /// <summary>
    /// Has no members yet, like the service that implements it.
    /// </summary>
    public interface IJobTemplateDownloadService
    {
    }
}
