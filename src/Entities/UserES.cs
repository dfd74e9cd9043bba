/*
 * Entity service over users that exposes only an untracked query; the id-based operations come
 * from BaseES.
 */
namespace EasyLink.Core.ServiceLayer.Entities
{
    using EasyLink.Core.DomainModel;
    using EasyLink.Core.Repository;
    using System.Linq;
    using Microsoft.EntityFrameworkCore;

    public class UserES : BaseES<User>, IUserES
    {
        protected override IRepository<User> _repo { get; }

        public UserES(IRepository<User> repo)
        {
            this._repo = repo;
        }

        public IQueryable<User> GetQueryAsNoTracking()
        {
            return _repo.Query().AsNoTracking();
        }
    }
}
