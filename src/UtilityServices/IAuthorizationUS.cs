/*
 * Contract that checks a request against a list of permission IDs and reports the outcome as a
 * Base DTO.
 */
using EasyLink.Core.Contracts.Request;
using EasyLink.Core.DTO;
using System.Collections.Generic;

namespace EasyLink.Core.ServiceLayer.UtilityServices
{
    public interface IAuthorizationUS
    {
        Base Authorize(IList<int> permissions, BaseRequest req);
    }
}
