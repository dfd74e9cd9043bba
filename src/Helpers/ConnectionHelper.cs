/*
 * An internal class with no members, so it carries no behaviour.
 */
using Newtonsoft.Json;

namespace EasyLink.Core.ServiceLayer.Helpers
{
    internal class ConnectionHelper
    {
    }
}
