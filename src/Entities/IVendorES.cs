/*
 * Data-access contract for Vendor entities that adds a loaded list and a composable query to the
 * IBaseES members.
 */
using EasyLink.Core.DomainModel;
using System.Collections.Generic;
using System.Linq;

namespace EasyLink.Core.ServiceLayer.Entities
{
    public interface IVendorES : IBaseES<Vendor>
    {
        IList<Vendor> GetList();
        IQueryable<Vendor> GetQuery();
    }
}
