/*
 * Settings for an authorization check: the required permission IDs, optional user and application
 * IDs, a user name and a token, each of them readable and writable.
 */
using EasyLink.Enum;
using System.Collections.Generic;

namespace EasyLink.Core.ServiceLayer.UtilityServices
{
    public interface IAuthorizationSettings
    {
        IList<int> permissionsRequired { get; set; }
        int? userId { get; set; }
        int? applicationID { get; set; }
        string userName { get; set; }
        string token { get; set; }
    }
}
