/*
 * Binds the doc database to its own unit of work, whose model holds only report files. It gives
 * that database repository, reader and writer types that accept only its unit of work.
 */
using EasyLink.Core.Repositories;
using EasyLink.Doc.DomainModel;
using Microsoft.EntityFrameworkCore;

namespace EasyLink.Doc.Repositories
{
    public interface IDocUnitOfWork : IUnitOfWork
    {
    }

    /// <summary>
    /// The doc database, where uploaded and generated files are kept.
    /// </summary>
    public class DocUnitOfWork : UnitOfWork, IDocUnitOfWork
    {
        public DocUnitOfWork(string connectionString) : base(connectionString)
        {
        }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            modelBuilder.Entity<ReportFile>();
        }
    }

    public class Repository<T> : EasyLink.Core.Repositories.Repository<T> where T : class
    {
        /// <summary>
        /// Taking IDocUnitOfWork keeps doc repositories off the core and client databases.
        /// </summary>
        public Repository(IDocUnitOfWork unitOfWork) : base(unitOfWork)
        {
        }
    }
}

namespace EasyLink.Doc.Repositories.CQRS
{
    public class Reader<T> : EasyLink.Core.Repositories.CQRS.Reader<T> where T : class
    {
        public Reader(Repository<T> repo) : base(repo)
        {
        }
    }

    /// <summary>
    /// Changes go through the doc repository and are saved when its DocUnitOfWork commits.
    /// </summary>
    public class Writer<T> : EasyLink.Core.Repositories.CQRS.Writer<T> where T : class
    {
        public Writer(Repository<T> repo) : base(repo)
        {
        }
    }
}
