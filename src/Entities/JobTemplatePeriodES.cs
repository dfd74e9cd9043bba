/*
 * Entity service for job template periods that adds only a raw query to the inherited ID lookup
 * and insert; the returned query is deferred and tracked.
 */
using EasyLink.Core.DomainModel;
using LANTEVIA.Libraries.DomainDriven;
using System.Data.Entity.Core;
using System.Linq;
using EasyLink.Core.Repository;

namespace EasyLink.Core.ServiceLayer.Entities
{
    public class JobTemplatePeriodES : BaseES<JobTemplatePeriod>, IJobTemplatePeriodES
    {
        protected override IRepository<JobTemplatePeriod> _repo { get; }

        public JobTemplatePeriodES(IRepository<JobTemplatePeriod> repo)
        {
            this._repo = repo;
        }
        public IQueryable<JobTemplatePeriod> GetQuery()
        {
            return _repo.Query();
        }


    }
}
