/*
 * Shared base for int-keyed entity services: each subclass supplies its repository through _repo
 * and inherits ID lookup and insert. The Guid-keyed base only declares a token repository property
 * and leaves all queries to subclasses.
 */
using System;
using System.Linq;
using System.Linq.Expressions;

using LANTEVIA.Libraries.DomainDriven;
using LANTEVIA.Libraries.Results;

using EasyLink.Core.Repository;
using EasyLink.Core.Repositories;

namespace EasyLink.Core.ServiceLayer.Entities
{
    public abstract class BaseES<TEntity> : IBaseES<TEntity> where TEntity : class, IEntity<int>
    {
        protected abstract IRepository<TEntity> _repo { get; }

        public IQueryable<TEntity> GetQueryByID(int ID)
        {
            return _repo.Query().Where(x => x.ID == ID);
        }

        public TEntity GetByID(int ID)
        {
            return _repo.Get(ID);
        }

        public bool Insert(TEntity entity)
        {
            IResult<TEntity> result = _repo.Add(entity);
            // Only the success flag is passed back; any messages the result carries are dropped.
            return result.Succeed;
        }
    }

    public abstract class BaseGUIDES<TEntity> : IBaseGUIDES<IEntity<Guid>> where TEntity : class, IEntity<Guid>
    {
        protected abstract ISingleUseTokensRepository _repo { get; }
    }
}
