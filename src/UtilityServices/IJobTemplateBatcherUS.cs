/*
 * Contract with one process method that takes a list of job templates and returns a
 * JobTemplateBatcherUSResult.
 */
using EasyLink.Core.DomainModel;
using System.Collections.Generic;

namespace EasyLink.Core.ServiceLayer.UtilityServices
{
    public interface IJobTemplateBatcherUS
    {
        JobTemplateBatcherUSResult process(IList<JobTemplate> jobTemplates);
    }
}
