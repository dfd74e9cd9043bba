/*
 * An empty internal class with no members or behaviour.
 */
namespace EasyLink.Core.ServiceLayer.Enums
{
    class Service
    {
    }
}
