/*
 * Data-access contract for UserToken records on the IBaseES base, with two queries and a lookup
 * that takes the token as a string.
 */
using EasyLink.Core.DomainModel;
using System.Linq;

namespace EasyLink.Core.ServiceLayer.Entities
{
    public interface ITokenES : IBaseES<UserToken>
    {
        IQueryable<UserToken> GetQueryAsNoTracking();
        IQueryable<UserToken> GetQuery();
        UserToken getToken(string token);
    }
}
