/*
 * Adds two IQueryable accessors over employees, one tracked and one untracked, to the shared
 * entity contract.
 */
namespace EasyLink.Core.ServiceLayer.Entities
{
    using EasyLink.Core.DomainModel;
    using EasyLink.Core.Repository;
    using LANTEVIA.Libraries.DomainDriven;
    using System.Linq;

    public interface IEmployeeES : IBaseES<Employee>
    {
        IQueryable<Employee> GetQuery();
        IQueryable<Employee> GetQueryAsNoTracking();
    }
}
