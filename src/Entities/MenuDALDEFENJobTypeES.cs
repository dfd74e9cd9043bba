/*
 * Entity service over MenuDALDEFENJobType rows with two reads: a list loaded into memory with the
 * highest ID first, and the repository query returned unfiltered.
 */
namespace EasyLink.Core.ServiceLayer.Entities
{
    using EasyLink.Core.DomainModel;
    using EasyLink.Core.Repository;
    using LANTEVIA.Libraries.DomainDriven;
    using System.Collections.Generic;
    using System.Linq;

    public class MenuDALDEFENJobTypeES : BaseES<MenuDALDEFENJobType>, IMenuDALDEFENJobTypeES
    {
        protected override IRepository<MenuDALDEFENJobType> _repo { get; }

        public MenuDALDEFENJobTypeES(IRepository<MenuDALDEFENJobType> repo)
        {
            this._repo = repo;
        }

        public IList<MenuDALDEFENJobType> GetList()
        {
            return _repo.Query().OrderByDescending(x => x.ID).ToList();
        }


        /// <summary>
        /// Nothing runs here; the query executes only when the caller enumerates it, so callers can
        /// add filters first.
        /// </summary>
        public IQueryable<MenuDALDEFENJobType> GetQuery()
        {
            return _repo.Query();
        }



    }
}
