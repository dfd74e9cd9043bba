/*
 * Settings contract for the SWMS service: connection string, EBWSUrl, user ID and an int-to-string
 * key-value pair named authResult.
 */
using EasyLink.Core.DTO;
using EasyLinkGlobals;
namespace EasyLink.Core.ServiceLayer.Interfaces
{
    public interface ISWMSSettings
    {
        string EasyLinkConnectionString { get; set; }
        string EBWSUrl { get; set; }
        int UserID { get; set; }
        EasyLinkKVP<int, string> authResult { get; set; }
    }
}
