/*
 * Inserts a list of job templates through the entity service and reports whether every insert
 * succeeded.
 */
using System.Collections.Generic;
using EasyLink.Core.DomainModel;
using EasyLink.Core.ServiceLayer.Entities;

namespace EasyLink.Core.ServiceLayer.UtilityServices
{
    public class JobTemplateBatcherUS : IJobTemplateBatcherUS
    {
        private IJobTemplateES _jtES;

        public JobTemplateBatcherUS(IJobTemplateES jtES)
        {
            _jtES = jtES;
        }

        /// <summary>
        /// Adds the templates to the unit of work; the caller's commit saves them.
        /// </summary>
        public JobTemplateBatcherUSResult process(IList<JobTemplate> jobTemplates)
        {
            var result = new JobTemplateBatcherUSResult { status = true };
            foreach (var jobTemplate in jobTemplates)
            {
                // The &= keeps status false after any failure but still inserts the rest; an empty
                // list gives true.
                result.status &= _jtES.Insert(jobTemplate);
            }
            return result;
        }
    }
}
