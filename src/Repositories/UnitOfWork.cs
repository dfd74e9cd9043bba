using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data.Entity.Validation;
using System.Linq;
using LANTEVIA.Libraries.Results;
using Microsoft.EntityFrameworkCore;

namespace EasyLink.Core.Repositories
{
    /// <summary>
    /// A database session: pending changes are saved by Commit and dropped by Rollback.
    /// </summary>
    public interface IUnitOfWork : IDisposable
    {
        IResult<int> Commit();
        IResult<int> Rollback();
    }

    /// <summary>
    /// The SQLite unit of work that the core, client and doc databases share; each subclass names
    /// its own entities.
    /// </summary>
    public abstract class UnitOfWork : DbContext, IUnitOfWork
    {
        private readonly string _connectionString;

        protected UnitOfWork(string connectionString)
        {
            _connectionString = connectionString;
        }

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            optionsBuilder.UseSqlite(_connectionString);
        }

        /// <summary>
        /// Return is the number of rows written; a failed save gives Succeed false with the error.
        /// Entities that break their data annotations throw DbEntityValidationException before
        /// anything is saved, as Entity Framework 6 did.
        /// </summary>
        public IResult<int> Commit()
        {
            var invalid = new List<ValidationResult>();
            foreach (var entry in ChangeTracker.Entries().Where(x => x.State == EntityState.Added || x.State == EntityState.Modified))
            {
                Validator.TryValidateObject(entry.Entity, new ValidationContext(entry.Entity), invalid, true);
            }
            if (invalid.Count > 0)
            {
                throw new DbEntityValidationException("Validation failed for one or more entities. " + string.Join(" ", invalid.Select(x => x.ErrorMessage)));
            }

            var result = new Result<int>();
            try
            {
                result.SetReturnValue(SaveChanges());
            }
            catch (Exception ex)
            {
                result.AddErrorMessage(ex.Message, ex);
            }
            return result;
        }

        public IResult<int> Rollback()
        {
            ChangeTracker.Clear();
            return new Result<int>();
        }
    }
}
