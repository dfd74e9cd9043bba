/*
 * Data-access contract for JobViewReadOnly entities that exposes a single query, named for
 * untracked reads.
 */
using EasyLink.Core.DomainModel;
using System.Linq;

namespace EasyLink.Core.ServiceLayer.Entities
{
    public interface IJobViewReadOnlyES: IBaseES<JobViewReadOnly>
    {
        IQueryable<JobViewReadOnly> GetQueryAsNoTracking();
    }
}
