using System.Collections.Generic;
using EasyLink.Core.Contracts.Request;
using EasyLink.Core.ServiceLayer.UtilityServices;

namespace EasyLink.Core.ServiceLayer.Tasks
{
    /// <summary>
    /// Gives the tasks the authorization check that every request passes first.
    /// </summary>
    public abstract class BaseTS : IBaseTS
    {
        private IAuthorizationUS _authorizationUS;

        protected BaseTS(IAuthorizationUS authUS)
        {
            Initialise(authUS);
        }

        /// <summary>
        /// Checks tokens against the core database of this connection string.
        /// </summary>
        protected BaseTS(string EasyLinkCoreConnectionString)
        {
            Initialise(new AuthorizationUS(EasyLinkCoreConnectionString));
        }

        public void Initialise(IAuthorizationUS authUS)
        {
            _authorizationUS = authUS;
        }

        protected bool authorize(IList<int> permissions, BaseRequest request)
        {
            return _authorizationUS.Authorize(permissions, request).Status;
        }
    }
}
