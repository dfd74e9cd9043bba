namespace EasyLink.Core.ServiceLayer.Entities
{
    using EasyLink.Core.DomainModel;
    using EasyLink.Core.Repository;
    using System.Collections.Generic;
    using System.Linq;
    using System;
    using EasyLink.Core.Contracts.Request;
    using Enum = EasyLink.Enum;
    using Newtonsoft.Json;
    using Microsoft.EntityFrameworkCore;

    public class JobTemplateDownloadES : BaseES<JobTemplateDownload>, IJobTemplateDownloadES
    {
        protected override IRepository<JobTemplateDownload> _repo { get; }

        public JobTemplateDownloadES(IRepository<JobTemplateDownload> repo)
        {
            this._repo = repo;
        }

        public IList<JobTemplateDownload> GetListAsNoTracking(int amountTake)
        {
            // Newest rows first, with the User navigation loaded in the same query; entities come
            // back detached, so edits to them are not saved by this context.
            return _repo.Query().Include(x => x.User).OrderByDescending(x => x.ID).AsNoTracking().Take(amountTake).ToList();
        }

        /// <summary>
        /// The query stays deferred, so callers can add filters or projections before it runs.
        /// </summary>
        public IQueryable<JobTemplateDownload> GetQueryByGuid(Guid guid)
        {
            return _repo.Query().Where(x => x.Guid == guid);
        }

        /// <summary>
        /// Returns null when no row has this Guid.
        /// </summary>
        public JobTemplateDownload GetByGuid(Guid guid)
        {
            return _repo.Query().Where(x => x.Guid == guid).FirstOrDefault();
        }

        /// <summary>
        /// Picks the oldest rows in the Complete status by ascending ID, at most batchSize of them, so
        /// repeated calls work through the backlog in insertion order.
        /// </summary>
        public IList<JobTemplateDownload> GetUploadsToValidate(int batchSize)
        {
            return _repo.Query().Where(x => x.StatusId == (int)EasyLink.Enum.JobTemplateDownloadStatus.Complete).OrderBy(x => x.ID).Take(batchSize).ToList();
        }
        /// <summary>
        /// Sets the current status and appends a matching history row, so the two always agree;
        /// nothing is saved until the caller commits.
        /// </summary>
        public void updateStatus(JobTemplateDownload dl, Enum.JobTemplateDownloadStatus newStatus, DateTime transactionDate, int userId)
        {
            dl.StatusId = (int)newStatus;
            dl.JobTemplateDownloadStatuses.Add(new JobTemplateDownloadStatus
            {
                InsertedByDate = transactionDate,
                InsertedById = userId,
                StatusId = (int)newStatus
            });
        }

        /// <summary>
        /// Builds an unsaved row in the Downloaded status with the whole request model stored as JSON in
        /// settings, plus the first history entry.
        /// </summary>
        public JobTemplateDownload Add(Guid dlGuid, TemplateModel requestModel)
        {
            // A single timestamp keeps the row and its first history entry identical.
            var now = DateTime.Now;
            var row = new JobTemplateDownload
            {
                Guid = dlGuid,
                InsertedByDate = now,
                InsertedById = requestModel.UserId,
                settings = JsonConvert.SerializeObject(requestModel),
                StatusId = (int)EasyLink.Enum.JobTemplateDownloadStatus.Downloaded,
            };
            row.JobTemplateDownloadStatuses.Add(new JobTemplateDownloadStatus
            {
                InsertedByDate = now,
                InsertedById = requestModel.UserId,
                StatusId = (int)EasyLink.Enum.JobTemplateDownloadStatus.Downloaded,
            });
            return row;
        }
        /// <summary>
        /// Same batching rule as GetUploadsToValidate, but for rows in the Validated status.
        /// </summary>
        public IList<JobTemplateDownload> GetUploadsToProcess(int batchSize)
        {
            return _repo.Query().Where(x => x.StatusId == (int)EasyLink.Enum.JobTemplateDownloadStatus.Validated).OrderBy(x => x.ID).Take(batchSize).ToList();
        }
    }
}
