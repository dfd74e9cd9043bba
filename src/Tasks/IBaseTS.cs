/*
 * Base contract with a single Initialise method that takes an IAuthorizationUS instance.
 */
using EasyLink.Core.ServiceLayer.UtilityServices;

namespace EasyLink.Core.ServiceLayer.Tasks
{
    public interface IBaseTS
    {
        void Initialise(IAuthorizationUS authUS);
    }
}
