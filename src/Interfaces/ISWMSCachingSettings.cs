namespace EasyLink.Core.ServiceLayer.Interfaces
{
    /// <summary>
    /// The caching service takes the same values as the SWMS service.
    /// </summary>
    public interface ISWMSCachingSettings : ISWMSSettings
    {
    }
}
