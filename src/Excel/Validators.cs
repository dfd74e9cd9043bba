/*
 * Checks an uploaded job template workbook held as bytes in a settings object, in two passes that
 * each parse those bytes afresh. Validate checks the optional file name rule, both sheets, the
 * guid cell and the header row. ValidateContent checks each row that JobTemplateSheet.Rows yields
 * against the job type list, the seasons, the sheet's period and the client's vendors, and saves a
 * marked copy to errorBytes when any row fails. Both set Status true only when no error message
 * was added.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ClosedXML.Excel;
using EasyLink.Core.DTO.JobTemplate;
using EasyLink.Enum;

namespace EasyLink.Core.Excel.Validators
{
    public interface IWorkBookValidator
    {
        JobTemplateValidationResult Validate();
        JobTemplateValidationResult ValidateContent();
    }

    /// <summary>
    /// Checks an uploaded job template workbook: Validate the layout and the download guid,
    /// ValidateContent every filled-in row, writing a copy that marks the bad rows to errorBytes.
    /// </summary>
    public class JobTemplate : IWorkBookValidator
    {
        private settings _settings;

        public class settings
        {
            public byte[] bytes { get; set; }
            public string fileName { get; set; }
            public bool checkFileName { get; set; }
            /// <summary>
            /// The client's contractors (id, name).
            /// </summary>
            public List<Tuple<int, string>> vendors { get; set; }
            public byte[] errorBytes { get; set; }
        }

        public JobTemplate(settings settings)
        {
            _settings = settings;
        }

        public JobTemplateValidationResult Validate()
        {
            var result = new JobTemplateValidationResult();
            // The name must start with jobTemplate_ in exact case and end in .xlsx in any case, so
            // jobTemplate_4.XLSX passes and JobTemplate_4.xlsx fails. A null name becomes an empty
            // string and fails the first test, so GetExtension never sees null.
            if (_settings.checkFileName && !(Path.GetFileName(_settings.fileName ?? "").StartsWith("jobTemplate_") && Path.GetExtension(_settings.fileName).Equals(".xlsx", StringComparison.OrdinalIgnoreCase)))
            {
                result.ErrorMessages.Add("File Name Error", "The file name is not that of a job template workbook");
            }
            // A parse failure or a missing sheet throws, which ends the checks with one Layout
            // Error; an earlier file name error is kept.
            try
            {
                using (var workbook = open())
                {
                    // Worksheet throws when a sheet of the layout is missing.
                    var sheet = workbook.Worksheet(JobTemplateSheet.TemplateSheet);
                    workbook.Worksheet(JobTemplateSheet.ListSheet);
                    // A failed parse leaves guid as Guid.Empty, and that value is still stored.
                    if (!Guid.TryParse(sheet.Cell(JobTemplateSheet.GuidRow, 2).GetString(), out Guid guid))
                    {
                        result.ErrorMessages.Add("Template Ref Error", "The workbook does not name its download");
                    }
                    result.guid = guid;
                    // Header i must exactly equal the cell in column i + 1 of the header row;
                    // cells after the last header are not checked.
                    if (!JobTemplateSheet.Headers.Select((x, i) => sheet.Cell(JobTemplateSheet.HeaderRow, i + 1).GetString() == x).All(x => x))
                    {
                        result.ErrorMessages.Add("Header Error", "The header row is not that of a job template workbook");
                    }
                }
            }
            catch (Exception ex)
            {
                result.ErrorMessages.Add("Layout Error", "The file is not a job template workbook: " + ex.Message);
            }
            result.Status = result.ErrorMessages.Count == 0;
            return result;
        }

        /// <summary>
        /// This method catches nothing, so an unreadable workbook or a missing sheet throws to the
        /// caller.
        /// </summary>
        public JobTemplateValidationResult ValidateContent()
        {
            var result = new JobTemplateValidationResult();
            using (var workbook = open())
            {
                var sheet = workbook.Worksheet(JobTemplateSheet.TemplateSheet);
                var jobTypes = JobTemplateSheet.List(workbook, JobTemplateSheet.JobTypeColumn);
                var vendorNames = _settings.vendors.Select(x => x.Item2).ToList();
                JobTemplateSheet.TryGetDate(sheet.Cell(JobTemplateSheet.PeriodRow, 3), out DateTime start);
                JobTemplateSheet.TryGetDate(sheet.Cell(JobTemplateSheet.PeriodRow, 4), out DateTime end);

                foreach (var row in JobTemplateSheet.Rows(sheet))
                {
                    var errors = new List<string>();
                    if (!jobTypes.Contains(row.JobType))
                    {
                        errors.Add("unknown job type " + row.JobType);
                    }
                    // IsDefined rejects numeric text such as 99, which TryParse accepts.
                    if (!System.Enum.TryParse(row.Season, out Season season) || !System.Enum.IsDefined(season))
                    {
                        errors.Add("unknown season " + row.Season);
                    }
                    for (int visit = 1; visit <= JobTemplateSheet.Visits(season); visit++)
                    {
                        // A visit date passes only if it parses and lies between start and end
                        // inclusive.
                        if (!JobTemplateSheet.TryGetDate(row.Date(visit), out DateTime date) || date < start || date > end)
                        {
                            errors.Add("visit " + visit + " needs a date in the period");
                        }
                        // Contractors are matched by exact name; the vendor ids are not used.
                        if (!vendorNames.Contains(row.Contractor(visit)))
                        {
                            errors.Add("visit " + visit + " contractor " + row.Contractor(visit) + " does not work for this client");
                        }
                    }
                    // A row's problems are joined into one message keyed by its row number,
                    // written just after the last header column and marked by a pink fill.
                    if (errors.Count > 0)
                    {
                        string text = string.Join("; ", errors);
                        result.ErrorMessages.Add("Row " + row.Cells.RowNumber(), text);
                        row.Cells.Cell(JobTemplateSheet.Headers.Length + 1).Value = text;
                        row.Cells.Style.Fill.BackgroundColor = XLColor.LightPink;
                    }
                }

                // The marked copy is saved only when a row failed. Otherwise errorBytes is left as
                // it was, and the uploaded bytes stay unchanged.
                if (result.ErrorMessages.Count > 0)
                {
                    sheet.Cell(JobTemplateSheet.HeaderRow, JobTemplateSheet.Headers.Length + 1).Value = "Errors";
                    using (var stream = new MemoryStream())
                    {
                        workbook.SaveAs(stream);
                        _settings.errorBytes = stream.ToArray();
                    }
                }
            }
            result.Status = result.ErrorMessages.Count == 0;
            return result;
        }

        private XLWorkbook open()
        {
            return new XLWorkbook(new MemoryStream(_settings.bytes));
        }
    }
}
