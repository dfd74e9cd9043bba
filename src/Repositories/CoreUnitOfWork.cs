/*
 * Sets up the core database's unit of work. Its model lists the entity types it can query and the
 * relationships between job templates, downloads, contractors, periods and users. A parameterless
 * constructor takes its connection string from configuration, and a repository for single-use
 * tokens sits on this unit of work.
 */
using System.Configuration;
using System.Linq;
using EasyLink.Core.DomainModel;
using Microsoft.EntityFrameworkCore;

namespace EasyLink.Core.Repositories
{
    public interface ICoreUnitOfWork : IUnitOfWork
    {
    }

    /// <summary>
    /// The core (EasyBuild) database.
    /// </summary>
    public class CoreUnitOfWork : UnitOfWork, ICoreUnitOfWork
    {
        public CoreUnitOfWork(string connectionString) : base(connectionString)
        {
        }

        /// <summary>
        /// Reads the connection string EasyBuildConnectionString from configuration.
        /// </summary>
        public CoreUnitOfWork() : base(ConfigurationManager.ConnectionStrings["EasyBuildConnectionString"].ConnectionString)
        {
        }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            modelBuilder.Entity<Default>();
            modelBuilder.Entity<ClientCompany>();
            modelBuilder.Entity<ClientCompanyAccessMap>();
            modelBuilder.Entity<DALDEFENErrorLog>();
            // Each template row requires a parent hazard cache, and the AutoInclude on the next
            // line loads the templates with every cache query.
            modelBuilder.Entity<EHASWMSHazardCache>().HasMany(x => x.Templates).WithOne().IsRequired();
            modelBuilder.Entity<EHASWMSHazardCache>().Navigation(x => x.Templates).AutoInclude();
            modelBuilder.Entity<Employee>();
            // Visit 1 and visit 2 each have their own contractor foreign key, so one template can
            // point at two different contractors.
            modelBuilder.Entity<JobTemplate>().HasOne(x => x.ContractorVisit1).WithMany().HasForeignKey(x => x.ContractorIdVisit1);
            modelBuilder.Entity<JobTemplate>().HasOne(x => x.ContractorVisit2).WithMany().HasForeignKey(x => x.ContractorIdVisit2);
            modelBuilder.Entity<JobTemplate>().HasOne(x => x.JobTemplatePeriod).WithMany().HasForeignKey(x => x.PeriodId);
            modelBuilder.Entity<JobTemplateDownload>().HasOne(x => x.User).WithMany().HasForeignKey(x => x.InsertedById);
            // Statuses point back to their download through JobTemplateDownloadID, with no
            // navigation from a status to its download.
            modelBuilder.Entity<JobTemplateDownload>().HasMany(x => x.JobTemplateDownloadStatuses).WithOne().HasForeignKey(x => x.JobTemplateDownloadID);
            modelBuilder.Entity<JobViewReadOnly>();
            modelBuilder.Entity<MenuCountryState>();
            modelBuilder.Entity<MenuDALDEFENJobType>();
            modelBuilder.Entity<MSDALocation>();
            modelBuilder.Entity<SingleUseToken>();
            modelBuilder.Entity<UserToken>();
            modelBuilder.Entity<Vendor>();
            modelBuilder.Entity<vw_DALDEFENCountry>();
        }
    }

    public interface ISingleUseTokensRepository
    {
        IQueryable<SingleUseToken> Query();
    }

    public class SingleUseTokensRepository : Repository<SingleUseToken>, ISingleUseTokensRepository
    {
        /// <summary>
        /// Query comes from the base Repository, which satisfies ISingleUseTokensRepository.
        /// </summary>
        public SingleUseTokensRepository(ICoreUnitOfWork unitOfWork) : base(unitOfWork)
        {
        }
    }
}
