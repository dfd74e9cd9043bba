using System;
using System.Globalization;
using System.Linq;
using EasyLink.Core.ServiceLayer.Entities;

namespace EasyLink.Core.ServiceLayer.UtilityServices
{
    public class JobTemplatePeriodUS : IJobTemplatePeriodUS
    {
        private IJobTemplatePeriodES _jtpES;
        private DateTime _comparisonDate;

        /// <summary>
        /// An empty comparison date means today.
        /// </summary>
        public JobTemplatePeriodUS(IJobTemplatePeriodES jtpES, string periodComparisonDate)
        {
            _jtpES = jtpES;
            _comparisonDate = String.IsNullOrEmpty(periodComparisonDate) ? DateTime.Today : DateTime.Parse(periodComparisonDate, CultureInfo.InvariantCulture).Date;
        }

        /// <summary>
        /// Periods whose run date is the comparison date.
        /// </summary>
        public PeriodsToProcessResult getPeriodsToProcess()
        {
            var next = _comparisonDate.AddDays(1);
            return new PeriodsToProcessResult
            {
                periods = _jtpES.GetQuery().Where(x => x.RunDate >= _comparisonDate && x.RunDate < next).Select(x => x.ID).ToList(),
                status = true
            };
        }

        /// <summary>
        /// Periods whose run date has passed but which have not ended.
        /// </summary>
        public PeriodsToProcessResult getPeriodsToProcessPostRunDate()
        {
            return new PeriodsToProcessResult
            {
                periods = _jtpES.GetQuery().Where(x => x.RunDate < _comparisonDate && x.EndDate >= _comparisonDate).Select(x => x.ID).ToList(),
                status = true
            };
        }
    }
}
