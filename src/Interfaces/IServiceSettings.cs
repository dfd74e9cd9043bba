/*
 * Settings contract carrying only the connection string.
 */
namespace EasyLink.Core.ServiceLayer.Interfaces
{
    public interface IServiceSettings
    {
        string EasyLinkConnectionString { get; set; }
    }
}
