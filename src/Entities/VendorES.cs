/*
 * Entity service over vendors offering a list loaded into memory and the raw repository query for
 * callers to compose.
 */
namespace EasyLink.Core.ServiceLayer.Entities
{
    using EasyLink.Core.DomainModel;
    using EasyLink.Core.Repository;
    using LANTEVIA.Libraries.DomainDriven;
    using System.Collections.Generic;
    using System.Linq;

    public class VendorES : BaseES<Vendor>, IVendorES
    {
        protected override IRepository<Vendor> _repo { get; }

        public VendorES(IRepository<Vendor> repo)
        {
            this._repo = repo;
        }
        
        /// <summary>
        /// Loads every vendor at once, with the highest ID first.
        /// </summary>
        public IList<Vendor> GetList()
        {
            return _repo.Query().OrderByDescending(x => x.ID).ToList();
        }


        public IQueryable<Vendor> GetQuery()
        {
            return _repo.Query();
        }
 
    }
}
