/*
 * Data-access contract for SingleUseToken records. It builds on the Guid-keyed IBaseGUIDES base
 * and adds two queries and a lookup by token Guid.
 */
using EasyLink.Core.DomainModel;
using System;
using System.Linq;

namespace EasyLink.Core.ServiceLayer.Entities
{
    public interface ISULTokenES : IBaseGUIDES<SingleUseToken>
    {
        IQueryable<SingleUseToken> GetQueryAsNoTracking();
        IQueryable<SingleUseToken> GetQuery();
        SingleUseToken getToken(Guid token);
    }
}
