/*
 * Entity service for job templates offering a highest-ID-first list, the raw query, and an
 * untracked query with related visits and the period loaded.
 */
using System.Collections.Generic;
using Microsoft.EntityFrameworkCore;
using System.Linq;
using EasyLink.Core.CQRS;
using EasyLink.Core.DomainModel;
using LANTEVIA.Libraries.DomainDriven;
using EasyLink.Core.Repository;

namespace EasyLink.Core.ServiceLayer.Entities
{
    public class JobTemplateES : BaseES<JobTemplate>, IJobTemplateES
    {
        protected override IRepository<JobTemplate> _repo { get; }

        public JobTemplateES(IRepository<JobTemplate> repo)
        {
            this._repo = repo;
        }

        /// <summary>
        /// ToList loads every row into memory, highest ID first.
        /// </summary>
        public IList<JobTemplate> GetList()
        {
            return _repo.Query()
                .OrderByDescending(x => x.ID)
                .ToList();
        }
        //Query()
        public IQueryable<JobTemplate> GetQuery()
        {
            return _repo.Query();
        }
        //AsNoTracking
        public IQueryable<JobTemplate> GetQueryNoTracking()
        {
            // Both contractor visits and the period come back in the same query, so callers can
            // read them without extra queries.
            return _repo.Query().Include(i => i.ContractorVisit1).Include(i => i.ContractorVisit2).Include(i => i.JobTemplatePeriod).AsNoTracking();
        }
    }
}
