/*
 * Entity service over user tokens that offers an untracked query, the tracked base query, and a
 * lookup of one token by its exact string.
 */
namespace EasyLink.Core.ServiceLayer.Entities
{
    using EasyLink.Core.DomainModel;
    using EasyLink.Core.Repository;
    using Microsoft.EntityFrameworkCore;
    using System.Linq;

    public class TokenES : BaseES<UserToken>, ITokenES
    {
        protected override IRepository<UserToken> _repo { get; }

        public TokenES(IRepository<UserToken> repo)
        {
            this._repo = repo;
        }


        public IQueryable<UserToken> GetQueryAsNoTracking()
        {
            return _repo.Query().AsNoTracking();
        }

        public IQueryable<UserToken> GetQuery()
        {
            return _repo.Query();
        }

        /// <summary>
        /// Returns null when no row matches; with no ordering applied, which row comes back among
        /// duplicates is left to the database.
        /// </summary>
        public UserToken getToken(string token)
        {
            return _repo.Query().Where(x => x.Token == token).FirstOrDefault();
        }



    }
}
