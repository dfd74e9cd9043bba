/*
 * Contract with two methods that each return a PeriodsToProcessResult, one for the plain case and
 * one for the case after the run date.
 */
using EasyLink.Core.DomainModel;
using LANTEVIA.Libraries.Results;

namespace EasyLink.Core.ServiceLayer.UtilityServices
{
    public interface IJobTemplatePeriodUS
    {
        PeriodsToProcessResult getPeriodsToProcess();
        PeriodsToProcessResult getPeriodsToProcessPostRunDate();
    }
}
