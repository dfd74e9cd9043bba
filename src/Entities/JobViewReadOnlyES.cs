/*
 * Wraps the job view repository behind a single query with Entity Framework change tracking turned
 * off, which ContractorTS uses to read vendor and client ids.
 */
namespace EasyLink.Core.ServiceLayer.Entities
{
    using EasyLink.Core.DomainModel;
    using EasyLink.Core.Repository;
    using System.Linq;
    using Microsoft.EntityFrameworkCore;

    public class JobViewReadOnlyES : BaseES<JobViewReadOnly>, IJobViewReadOnlyES
    {
        protected override IRepository<JobViewReadOnly> _repo { get; }

        public JobViewReadOnlyES(IRepository<JobViewReadOnly> repo)
        {
            this._repo = repo;
        }

      

        public IQueryable<JobViewReadOnly> GetQueryAsNoTracking()
        {
            return _repo.Query().AsNoTracking();
        }       

     
    }
}
