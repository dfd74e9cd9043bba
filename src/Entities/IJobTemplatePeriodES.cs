/*
 * Data-access contract for JobTemplatePeriod entities that adds only a composable query to the
 * IBaseES members.
 */
using EasyLink.Core.DomainModel;
using System.Linq;

namespace EasyLink.Core.ServiceLayer.Entities
{
    public interface IJobTemplatePeriodES: IBaseES<JobTemplatePeriod>
    {
        IQueryable<JobTemplatePeriod> GetQuery();
    }
}
