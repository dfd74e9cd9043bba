/*
 * Entity service for employees that exposes the repository query both as returned and with change
 * tracking turned off.
 */
using EasyLink.Core.DomainModel;
using EasyLink.Core.Repository;
using LANTEVIA.Libraries.DomainDriven;
using Microsoft.EntityFrameworkCore;
using System.Linq;
namespace EasyLink.Core.ServiceLayer.Entities
{
    public class EmployeeES : BaseES<Employee>, IEmployeeES
    {
        protected override IRepository<Employee> _repo { get; }
        public EmployeeES(IRepository<Employee> repo)
        {
            this._repo = repo;
        }

        /// <summary>
        /// Entities from this query stay tracked, unlike GetQueryAsNoTracking, so edits reach the
        /// context's change tracker.
        /// </summary>
        public IQueryable<Employee> GetQuery()
        {
            return _repo.Query();
        }
        // AsNoTracking
        public IQueryable<Employee> GetQueryAsNoTracking()
        {
            return _repo.Query()
                        .AsNoTracking<Employee>();

        }
    }
}
