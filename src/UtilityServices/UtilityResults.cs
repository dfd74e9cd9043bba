using System.Collections.Generic;
using EasyLink.Core.DomainModel;

namespace EasyLink.Core.ServiceLayer.UtilityServices
{
    /// <summary>
    /// The templates to start a period's workbook from, and the period they belong to.
    /// </summary>
    public class JobTemplateUSResult
    {
        public IList<JobTemplate> jobTemplates { get; set; } = new List<JobTemplate>();
        public JobTemplatePeriod sourcePeriod { get; set; }
    }

    public class JobTemplateBatcherUSResult
    {
        public bool status { get; set; }
    }

    public class PeriodsToProcessResult
    {
        public bool status { get; set; }
        public IList<int> periods { get; set; } = new List<int>();
    }

    /// <summary>
    /// Readable names of what a template request was for.
    /// </summary>
    public class TemplateRequestUnpackResult
    {
        public string clientCompanyName { get; set; }
        public string periodName { get; set; }
        public string contractorName { get; set; }
    }
}
