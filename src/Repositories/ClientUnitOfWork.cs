/*
 * Binds the client database to its own unit of work, whose model maps only client company
 * locations and contractor client mappings, and gives it repository and reader types.
 */
using EasyLink.Client.DomainModel;
using EasyLink.Core.Repositories;
using Microsoft.EntityFrameworkCore;

namespace EasyLink.Client.Repositories
{
    public interface IClientUnitOfWork : IUnitOfWork
    {
    }

    /// <summary>
    /// The client database.
    /// </summary>
    public class ClientUnitOfWork : UnitOfWork, IClientUnitOfWork
    {
        public ClientUnitOfWork(string connectionString) : base(connectionString)
        {
        }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            modelBuilder.Entity<ClientCompanyLocation>();
            modelBuilder.Entity<ContractorClientMapping>();
        }
    }

    public class Repository<T> : EasyLink.Core.Repositories.Repository<T> where T : class
    {
        /// <summary>
        /// Taking IClientUnitOfWork keeps a client repository from being built on the core or doc
        /// unit of work.
        /// </summary>
        public Repository(IClientUnitOfWork unitOfWork) : base(unitOfWork)
        {
        }
    }
}

namespace EasyLink.Client.Repositories.CQRS
{
    public class Reader<T> : EasyLink.Core.Repositories.CQRS.Reader<T> where T : class
    {
        /// <summary>
        /// Accepts only the client Repository, so this reader reads the client database.
        /// </summary>
        public Reader(Repository<T> repo) : base(repo)
        {
        }
    }
}
