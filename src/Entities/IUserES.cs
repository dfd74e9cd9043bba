/*
 * Data-access contract for User entities that adds one query, named for untracked reads, to
 * IBaseES.
 */
using EasyLink.Core.DomainModel;
using System.Linq;

namespace EasyLink.Core.ServiceLayer.Entities
{
    public interface IUserES : IBaseES<User>
    {
        IQueryable<User> GetQueryAsNoTracking();
    }
}
