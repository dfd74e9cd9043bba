/*
 * Data-access contract for JobTemplateDownload records. It extends IBaseES with lookups by Guid,
 * batched fetches of uploads that are waiting for validation or processing, creation from a
 * TemplateModel under a given Guid, and a status change stamped with a transaction date and a user
 * ID.
 */
using EasyLink.Core.Contracts.Request;
using EasyLink.Core.DomainModel;
using EasyLink.Enum;
using JobTemplateDownloadStatus = EasyLink.Enum.JobTemplateDownloadStatus;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EasyLink.Core.ServiceLayer.Entities
{
    public interface IJobTemplateDownloadES: IBaseES<JobTemplateDownload>
    {
        IList<JobTemplateDownload> GetListAsNoTracking(int amountTake);
        /// <summary>
        /// Returns an IQueryable rather than a loaded record, so callers can add filters before the
        /// query runs.
        /// </summary>
        IQueryable<JobTemplateDownload> GetQueryByGuid(Guid guid);
        JobTemplateDownload GetByGuid(Guid guid);
        IList<JobTemplateDownload> GetUploadsToValidate(int batchSize);
        JobTemplateDownload Add(Guid dlGuid, TemplateModel requestModel);
        IList<JobTemplateDownload> GetUploadsToProcess(int batchSize);
        void updateStatus(JobTemplateDownload dl, JobTemplateDownloadStatus newStatus, DateTime transactionDate, int userId);
    }
}
