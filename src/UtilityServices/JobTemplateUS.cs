using System;
using System.Linq;
using System.Text.RegularExpressions;
using EasyLink.Core.DTO.JobTemplate;
using EasyLink.Core.ServiceLayer.Entities;

namespace EasyLink.Core.ServiceLayer.UtilityServices
{
    public class JobTemplateUS : IJobTemplateUS
    {
        private IJobTemplateES _jtES;

        public JobTemplateUS(IJobTemplateES jtES)
        {
            _jtES = jtES;
        }

        /// <summary>
        /// The client's templates for the period; when it has none, those of the latest earlier
        /// period that has some, which is then the source period.
        /// </summary>
        public JobTemplateUSResult getJobTemplates(int periodid, int clientCompanyId)
        {
            var result = new JobTemplateUSResult();
            var clientTemplates = _jtES.GetQueryNoTracking().Where(x => x.ClientCompanyId == clientCompanyId && x.PeriodId <= periodid);
            var source = clientTemplates.OrderByDescending(x => x.PeriodId).FirstOrDefault();
            if (source != null)
            {
                result.jobTemplates = clientTemplates.Where(x => x.PeriodId == source.PeriodId).ToList();
                result.sourcePeriod = source.JobTemplatePeriod;
            }
            return result;
        }

        /// <summary>
        /// The status name in words, such as "Failed To Validate".
        /// </summary>
        public string getDownloadStatusDescription(int statusId)
        {
            return Regex.Replace(((EasyLink.Enum.JobTemplateDownloadStatus)statusId).ToString(), "(?<=[a-z])(?=[A-Z])", " ");
        }

        /// <summary>
        /// Writes the created job id on visit 1 or 2 of its template; saved by the caller's commit.
        /// </summary>
        public bool updateJobData(JobTemplateCreateResultItem item, DateTime updateDate)
        {
            var template = _jtES.GetQuery().FirstOrDefault(x => x.ID == item.templateID);
            if (template == null)
            {
                return false;
            }
            if (item.sequenceID == 2)
            {
                template.JobCreatedID2 = item.jobID;
            }
            else
            {
                template.JobCreatedID1 = item.jobID;
            }
            template.UpdatedByDate = updateDate;
            return true;
        }
    }
}
