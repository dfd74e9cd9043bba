/*
 * Declares query, reader and writer contracts over entities and implements them on a repository. A
 * Reader hands out ReaderQuery objects that wrap the repository's IQueryable; Filter and OrderBy
 * compose onto it, and List or Single runs it. A Writer forwards adds, updates and deletes to its
 * repository, whose unit of work saves them on Commit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using EasyLink.Core.CQRS;
using EasyLink.Core.Repositories;
using EasyLink.Core.Repository;
using LANTEVIA.Libraries.DomainDriven.CQRS;
using LANTEVIA.Libraries.Results;

namespace EasyLink.Core.CQRS
{
    public interface IQuery<T> where T : class
    {
        IQuery<T> Filter(Expression<Func<T, bool>> predicate);
        IQuery<T> OrderBy<TKey>(Expression<Func<T, TKey>> key, OrderByDirection direction = OrderByDirection.Ascending);
        List<T> List();
        /// <summary>
        /// The first row in the query's order, or null when there is none.
        /// </summary>
        T Single();
    }

    public interface IReader<T> where T : class
    {
        IQuery<T> Query();
        /// <summary>
        /// Null when no row has this key.
        /// </summary>
        T GetById(object id);
        IQueryable<T> AsQueryable();
    }

    public interface IWriter<T> : IDisposable where T : class
    {
        IUnitOfWork UnitOfWork { get; }
        IResult<T> Add(T entity);
        void Update(object id, Action<T> update);
        void Delete(T entity);
    }
}

namespace EasyLink.Core.Repositories.CQRS
{
    public class Reader<T> : IReader<T> where T : class
    {
        private readonly IRepository<T> _repo;

        public Reader(IRepository<T> repo)
        {
            _repo = repo;
        }

        public IQuery<T> Query()
        {
            return new ReaderQuery<T>(_repo.Query());
        }

        public T GetById(object id)
        {
            return _repo.Get(id);
        }

        public IQueryable<T> AsQueryable()
        {
            return _repo.Query();
        }
    }

    public class ReaderQuery<T> : IQuery<T> where T : class
    {
        private IQueryable<T> _query;

        public ReaderQuery(IQueryable<T> query)
        {
            _query = query;
        }

        /// <summary>
        /// Filter and OrderBy change this instance and return it, so a query object that is kept
        /// and filtered again keeps its earlier filters.
        /// </summary>
        public IQuery<T> Filter(Expression<Func<T, bool>> predicate)
        {
            _query = _query.Where(predicate);
            return this;
        }

        public IQuery<T> OrderBy<TKey>(Expression<Func<T, TKey>> key, OrderByDirection direction = OrderByDirection.Ascending)
        {
            // Each call is a fresh OrderBy, not ThenBy, so a second call sorts the whole result
            // again rather than adding a tie-break key.
            _query = direction == OrderByDirection.Descending ? _query.OrderByDescending(key) : _query.OrderBy(key);
            return this;
        }

        public List<T> List()
        {
            return _query.ToList();
        }

        public T Single()
        {
            // FirstOrDefault gives the first row, or null when there is none, with no check that
            // only one row matches.
            return _query.FirstOrDefault();
        }
    }

    /// <summary>
    /// Changes are saved by the repository's unit of work, which the caller disposes.
    /// </summary>
    public class Writer<T> : IWriter<T> where T : class
    {
        private readonly Repository<T> _repo;

        public Writer(Repository<T> repo)
        {
            _repo = repo;
        }

        public IUnitOfWork UnitOfWork
        {
            get { return _repo.UnitOfWork; }
        }

        public IResult<T> Add(T entity)
        {
            return _repo.Add(entity);
        }

        public void Update(object id, Action<T> update)
        {
            // The entity is fetched and changed in place; the change is tracked and written only
            // when the unit of work commits.
            update(_repo.Get(id));
        }

        public void Delete(T entity)
        {
            _repo.Delete(entity);
        }

        /// <summary>
        /// Nothing is released here; the unit of work belongs to whoever created the repository.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
