/*
 * Data-access contract for MenuDALDEFENJobType entities that adds a loaded list and a composable
 * query to the IBaseES members.
 */
using EasyLink.Core.DomainModel;
using System.Collections.Generic;
using System.Linq;

namespace EasyLink.Core.ServiceLayer.Entities
{
    public interface IMenuDALDEFENJobTypeES : IBaseES<MenuDALDEFENJobType>
    {
        IList<MenuDALDEFENJobType> GetList();
        IQueryable<MenuDALDEFENJobType> GetQuery();
    }
}
