/*
 * Writes the job template workbook that a client fills in. Build puts the download guid, the
 * client name, and the period with its start and end dates at the top, then the column headers.
 * Below them it writes one row per location with its ID and centre code and, when the location has
 * a template, that template's job type, season and contractors. A second sheet lists contractor
 * names, job type names and season names, and the saved workbook comes back as bytes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ClosedXML.Excel;
using EasyLink.Client.DomainModel;
using EasyLink.Core.Contracts.Request;
using EasyLink.Core.DomainModel;
using EasyLink.Enum;

namespace EasyLink.Core.Excel.Providers
{
    public interface IWorkBookProvider
    {
        WorkBookResult Build();
    }

    public class WorkBookResult
    {
        public bool status { get; set; }
        public byte[] bytes { get; set; }
    }

    /// <summary>
    /// The job template workbook of a client and period, a row per location, pre-filled from the
    /// templates of the source period (dates only when that is the target period itself).
    /// </summary>
    public class JobTemplate : IWorkBookProvider
    {
        private settings _settings;

        public class settings
        {
            public Guid guid { get; set; }
            public TemplateModel templateModel { get; set; }
            public string clientCompanyName { get; set; }
            public string periodName { get; set; }
            public JobTemplatePeriod targetPeriod { get; set; }
            public JobTemplatePeriod sourcePeriod { get; set; }
            public IList<ClientCompanyLocation> locations { get; set; }
            public IList<EasyLink.Core.DomainModel.JobTemplate> jobTemplates { get; set; }
            public List<Tuple<int, string>> vendorList { get; set; }
            public List<Tuple<int, string>> jobTypeList { get; set; }
        }

        public JobTemplate(settings settings)
        {
            _settings = settings;
        }

        public WorkBookResult Build()
        {
            using (var workbook = new XLWorkbook())
            {
                var sheet = workbook.AddWorksheet(JobTemplateSheet.TemplateSheet);
                sheet.Cell(JobTemplateSheet.GuidRow, 1).Value = "Download";
                // Written as text; it ties an uploaded workbook back to the download record it was
                // made for.
                sheet.Cell(JobTemplateSheet.GuidRow, 2).Value = _settings.guid.ToString();
                sheet.Cell(JobTemplateSheet.ClientRow, 1).Value = "Client";
                sheet.Cell(JobTemplateSheet.ClientRow, 2).Value = _settings.clientCompanyName;
                sheet.Cell(JobTemplateSheet.PeriodRow, 1).Value = "Period";
                sheet.Cell(JobTemplateSheet.PeriodRow, 2).Value = _settings.periodName;
                sheet.Cell(JobTemplateSheet.PeriodRow, 3).Value = _settings.targetPeriod.StartDate;
                sheet.Cell(JobTemplateSheet.PeriodRow, 4).Value = _settings.targetPeriod.EndDate;
                for (int i = 0; i < JobTemplateSheet.Headers.Length; i++)
                {
                    sheet.Cell(JobTemplateSheet.HeaderRow, i + 1).Value = JobTemplateSheet.Headers[i];
                }

                // Example: with target period 5, a source period 5 copies the visit dates, while a
                // source period 4 or none leaves the date cells empty but still fills job type,
                // season and contractors.
                bool ownDates = _settings.sourcePeriod != null && _settings.sourcePeriod.ID == _settings.targetPeriod.ID;
                int row = JobTemplateSheet.HeaderRow;
                foreach (var location in _settings.locations)
                {
                    // The pre-increment puts the first location on row 6, right after the header
                    // row, which is where JobTemplateSheet.Rows starts reading.
                    var cells = sheet.Row(++row);
                    cells.Cell(1).Value = location.ID;
                    cells.Cell(2).Value = location.CentreCode;
                    // Only the first template with this location ID is used; any others for the
                    // same location are ignored.
                    var template = _settings.jobTemplates.FirstOrDefault(x => x.LocationId == location.ID);
                    if (template != null)
                    {
                        cells.Cell(3).Value = _settings.jobTypeList.Where(x => x.Item1 == template.JobTypeId).Select(x => x.Item2).FirstOrDefault();
                        // Writes the enum name, such as "WinterAndSummer", which is the form the
                        // processor's Enum.TryParse expects.
                        cells.Cell(4).Value = ((Season)template.SeasonId).ToString();
                        // Follows JobTemplateSheet.Row, where visit v's date is in column 3+2v and
                        // its contractor in 4+2v: columns 5 and 6 for visit 1, 7 and 8 for visit
                        // 2.
                        cells.Cell(5).Value = ownDates ? template.DateOfVisit1 : null;
                        cells.Cell(6).Value = template.ContractorVisit1?.Name;
                        cells.Cell(7).Value = ownDates ? template.DateOfVisit2 : null;
                        // The contractor name written here is what the processor later looks up in
                        // its vendor list.
                        cells.Cell(8).Value = template.ContractorVisit2?.Name;
                    }
                }

                var lists = workbook.AddWorksheet(JobTemplateSheet.ListSheet);
                writeList(lists, JobTemplateSheet.ContractorColumn, "Contractors", _settings.vendorList.Select(x => x.Item2));
                writeList(lists, JobTemplateSheet.JobTypeColumn, "Job Types", _settings.jobTypeList.Select(x => x.Item2));
                // Seasons are listed in declaration order: Summer, Winter, WinterAndSummer.
                writeList(lists, JobTemplateSheet.SeasonColumn, "Seasons", System.Enum.GetNames(typeof(Season)));

                using (var stream = new MemoryStream())
                {
                    workbook.SaveAs(stream);
                    // Status is always true on return; any exception from ClosedXML propagates to
                    // the caller instead.
                    return new WorkBookResult { status = true, bytes = stream.ToArray() };
                }
            }
        }

        /// <summary>
        /// Puts the title in row 1 and the values from row 2 down, so JobTemplateSheet.List, which
        /// skips the first used cell, reads back only the values; two vendors land in rows 2 and 3.
        /// </summary>
        private void writeList(IXLWorksheet sheet, int column, string title, IEnumerable<string> values)
        {
            sheet.Cell(1, column).Value = title;
            int row = 1;
            foreach (var value in values)
            {
                sheet.Cell(++row, column).Value = value;
            }
        }
    }
}
