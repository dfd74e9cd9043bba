/*
 * Job template contract that fetches templates for a period and a client, turns a download status
 * ID into text, and updates job data from a create-result item, returning a bool.
 */
using EasyLink.Core.DTO.JobTemplate;
using System;

namespace EasyLink.Core.ServiceLayer.UtilityServices
{
    public interface IJobTemplateUS
    {
        JobTemplateUSResult getJobTemplates(int periodid, int clientCompanyId);
        string getDownloadStatusDescription(int statusId);
        bool updateJobData(JobTemplateCreateResultItem item, DateTime updateDate);
    }
}
