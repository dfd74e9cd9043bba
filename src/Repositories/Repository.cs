/*
 * Gives generic entity access over an Entity Framework Core context by casting the unit of work to
 * DbContext and using its set for T. Add and Delete only stage changes in that context, and
 * nothing reaches the database until the unit of work's Commit. Add reports failures through its
 * result instead of throwing.
 */
using System;
using System.Linq;
using EasyLink.Core.Repository;
using LANTEVIA.Libraries.Results;
using Microsoft.EntityFrameworkCore;

namespace EasyLink.Core.Repository
{
    public interface IRepository<T> where T : class
    {
        IQueryable<T> Query();
        /// <summary>
        /// Null when no row has this key.
        /// </summary>
        T Get(object id);
        IResult<T> Add(T entity);
    }
}

namespace EasyLink.Core.Repositories
{
    /// <summary>
    /// Entity access through one unit of work; what is added or deleted is saved by its Commit.
    /// </summary>
    public class Repository<T> : IRepository<T> where T : class
    {
        public IUnitOfWork UnitOfWork { get; }

        public Repository(IUnitOfWork unitOfWork)
        {
            UnitOfWork = unitOfWork;
        }

        private DbSet<T> _set
        {
            // The cast needs the unit of work to be a DbContext; any other IUnitOfWork throws
            // InvalidCastException here.
            get { return ((DbContext)UnitOfWork).Set<T>(); }
        }

        public IQueryable<T> Query()
        {
            return _set;
        }

        public T Get(object id)
        {
            // Find looks at tracked entities before querying, so an entity added but not yet
            // committed is found by its key.
            return _set.Find(id);
        }

        public IResult<T> Add(T entity)
        {
            var result = new Result<T>();
            try
            {
                _set.Add(entity);
                result.SetReturnValue(entity);
            }
            catch (Exception ex)
            {
                // On failure no return value is set; the exception is kept with its message.
                result.AddErrorMessage(ex.Message, ex);
            }
            return result;
        }

        public void Delete(T entity)
        {
            _set.Remove(entity);
        }
    }
}
