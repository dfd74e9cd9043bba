/*
 * Reads a filled-in job template workbook and builds JobTemplate entities from it. Process takes
 * the client and period from the JSON settings stored on the download and loads every job type
 * through the reader. It then walks each row that names a job type, matching centre code, job type
 * description, season name, and each visit's contractor name and date against the lists in
 * settings. An error on any row makes the whole result fail and empties its template list, so
 * callers get either every template or none, along with errors keyed by row.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ClosedXML.Excel;
using EasyLink.Core.Contracts.Request;
using EasyLink.Core.CQRS;
using EasyLink.Core.DomainModel;
using EasyLink.Core.DTO.JobTemplate;
using EasyLink.Enum;
using Newtonsoft.Json;

namespace EasyLink.Core.Excel.Processors
{
    public interface IWorkBookProcessor
    {
        JobTemplateProcessResult Process();
    }

    /// <summary>
    /// Turns the rows of a validated workbook into job templates of the download's client and
    /// period: centre code to location, job type text to id, contractor names to vendor ids.
    /// </summary>
    public class JobTemplate : IWorkBookProcessor
    {
        private settings _settings;

        public class settings
        {
            public byte[] bytes { get; set; }
            public bool checkFileName { get; set; }
            /// <summary>
            /// Vendors (id, name).
            /// </summary>
            public List<Tuple<int, string>> vendors { get; set; }
            public EasyLink.Core.DomainModel.JobTemplateDownload JobTemplateDownload { get; set; }
            public IReader<MenuDALDEFENJobType> jobTypeReader { get; set; }
            /// <summary>
            /// Locations (id, centre code).
            /// </summary>
            public List<Tuple<int, string>> centres { get; set; }
        }

        public JobTemplate(settings settings)
        {
            _settings = settings;
        }

        public JobTemplateProcessResult Process()
        {
            var result = new JobTemplateProcessResult();
            // Client and period come only from this stored request; the workbook's own client and
            // period cells are not read here.
            var request = JsonConvert.DeserializeObject<TemplateModel>(_settings.JobTemplateDownload.settings);
            // Job types are loaded once per call and matched by Description against the trimmed
            // cell text.
            var jobTypes = _settings.jobTypeReader.Query().List();
            using (var workbook = new XLWorkbook(new MemoryStream(_settings.bytes)))
            {
                foreach (var row in JobTemplateSheet.Rows(workbook.Worksheet(JobTemplateSheet.TemplateSheet)))
                {
                    string rowKey = "Row " + row.Cells.RowNumber();
                    // Matching is exact, case-sensitive string equality, so a centre code that
                    // differs only in case counts as unknown.
                    var centre = _settings.centres.FirstOrDefault(x => x.Item2 == row.CentreCode);
                    var jobType = jobTypes.FirstOrDefault(x => x.Description == row.JobType);
                    // Enum.TryParse without ignoreCase needs the exact name, such as "Winter", but
                    // it also accepts a numeric string: "3" parses as WinterAndSummer.
                    if (centre == null || jobType == null || !System.Enum.TryParse(row.Season, out Season season))
                    {
                        // Each row reaches this Add at most once, and before any visit message for
                        // it, so its "Row n" key is still new.
                        result.ErrorMessages.Add(rowKey, "unknown centre, job type or season");
                        continue;
                    }
                    var template = new EasyLink.Core.DomainModel.JobTemplate
                    {
                        ClientCompanyId = request.ClientCompanyId,
                        PeriodId = request.PeriodId,
                        LocationId = centre.Item1,
                        JobTypeId = jobType.ID,
                        SeasonId = (int)season
                    };
                    // Example: Winter gives one pass, using the date in column 5 and the
                    // contractor in column 6; WinterAndSummer adds a second pass over columns 7
                    // and 8.
                    for (int visit = 1; visit <= JobTemplateSheet.Visits(season); visit++)
                    {
                        var vendor = _settings.vendors.FirstOrDefault(x => x.Item2 == row.Contractor(visit));
                        if (vendor == null || !JobTemplateSheet.TryGetDate(row.Date(visit), out DateTime date))
                        {
                            // The indexer overwrites, so if both visits fail, only visit 2's
                            // message is kept for the row.
                            result.ErrorMessages[rowKey] = "visit " + visit + " needs a date and a known contractor";
                            // Only this visit is skipped and the template is still added, but the
                            // non-empty error list later clears every template.
                            continue;
                        }
                        if (visit == 1)
                        {
                            template.DateOfVisit1 = date;
                            template.ContractorIdVisit1 = vendor.Item1;
                        }
                        else
                        {
                            template.DateOfVisit2 = date;
                            template.ContractorIdVisit2 = vendor.Item1;
                        }
                    }
                    result.JobTemplates.Add(template);
                }
            }
            // A workbook with no filled rows has no errors, so it gives Status true and an empty
            // list.
            result.Status = result.ErrorMessages.Count == 0;
            if (!result.Status)
            {
                result.JobTemplates.Clear();
            }
            return result;
        }
    }
}
