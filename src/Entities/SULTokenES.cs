/*
 * Entity service for single-use tokens keyed by Guid, reading through the token repository set in
 * the constructor, with tracked and untracked queries and a lookup by token value.
 */
using Microsoft.EntityFrameworkCore;
using System.Linq;

using EasyLink.Core.DomainModel;
using EasyLink.Core.Repositories;
using System;

namespace EasyLink.Core.ServiceLayer.Entities
{
    public class SULTokenES : BaseGUIDES<SingleUseToken>, ISULTokenES
    {
        protected override ISingleUseTokensRepository _repo { get; }
        public SULTokenES(ISingleUseTokensRepository repo)
        {
            this._repo = repo;
        }

        public  IQueryable<SingleUseToken> GetQueryAsNoTracking()
        {
            return _repo.Query().AsNoTracking();
        }

        public  IQueryable<SingleUseToken> GetQuery()
        {
            return _repo.Query();
        }

        /// <summary>
        /// Returns null when no token has this ID.
        /// </summary>
        public SingleUseToken getToken(Guid token)
        {
            return _repo.Query().Where(x => x.ID == token).FirstOrDefault();
        }
    }
}
