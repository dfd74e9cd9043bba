/*
 * Checks a request's token against the core database named by the connection string given at
 * construction.
 */
using System.Collections.Generic;
using EasyLink.Core.Contracts.Request;
using EasyLink.Core.DomainModel;
using EasyLink.Core.DTO;
using EasyLink.Core.Repositories;
using EasyLink.Core.ServiceLayer.Entities;

namespace EasyLink.Core.ServiceLayer.UtilityServices
{
    public class AuthorizationUS : IAuthorizationUS
    {
        private string _EasyLinkCoreConnectionString;

        public AuthorizationUS(string EasyLinkCoreConnectionString)
        {
            _EasyLinkCoreConnectionString = EasyLinkCoreConnectionString;
        }

        /// <summary>
        /// Status is true when the request's token is a token of the request's user.
        /// </summary>
        public Base Authorize(IList<int> permissions, BaseRequest req)
        {
            var result = new Base();
            // A new core unit of work is opened for each call and disposed before the result is
            // returned.
            using (var unitOfWork = new CoreUnitOfWork(_EasyLinkCoreConnectionString))
            {
                var token = new TokenES(new Repository<UserToken>(unitOfWork)).getToken(req.Token);
                // A token that is not found, or that belongs to another user, fails; the error
                // message is added only in that case.
                result.Status = token != null && token.UserId == req.UserId;
            }
            if (!result.Status)
            {
                result.ErrorMessages.Add("Authorization Error", "The token is not valid for this user");
            }
            return result;
        }
    }
}
