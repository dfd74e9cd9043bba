/*
 * Data-access contract for JobTemplate entities, with a loaded list and two queries, one of them
 * named for untracked reads.
 */
using EasyLink.Core.DomainModel;
using System.Collections.Generic;
using System.Linq;

namespace EasyLink.Core.ServiceLayer.Entities
{
    public interface IJobTemplateES: IBaseES<JobTemplate>
    {
        IList<JobTemplate> GetList();
        IQueryable<JobTemplate> GetQuery();
        IQueryable<JobTemplate> GetQueryNoTracking();
    }
}
