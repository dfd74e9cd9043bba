/*
 * Tests create it through Start and dispose it asynchronously; port 0 lets the system choose a
 * free port.
 */
using EasyLinkServices;

namespace EasyLink.Core.ServiceLayer.Tests
{
    /// <summary>
    /// The EasyLinkServices stand-in, started in-process on a free loopback port.
    /// </summary>
    public sealed class StandIn : IAsyncDisposable
    {
        public readonly EasyLinkServicesStandIn Server = new EasyLinkServicesStandIn(new[] { "--urls", "http://127.0.0.1:0" });
        /// <summary>
        /// The chosen port is known only after StartAsync, so read Url after Start.
        /// </summary>
        public string Url => Server.App.Urls.First();

        public static async Task<StandIn> Start()
        {
            var standIn = new StandIn();
            await standIn.Server.App.StartAsync();
            return standIn;
        }

        public async ValueTask DisposeAsync() => await Server.App.DisposeAsync();
    }
}
