/*
 * Settings contract holding only the connection string for the internal company service.
 */
namespace EasyLink.Core.ServiceLayer.Interfaces
{
    public interface IInternalCompanyServiceSettings
    {
        string EasyLinkConnectionString { get; set; }
    }
}
