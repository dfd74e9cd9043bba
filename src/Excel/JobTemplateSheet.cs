using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ClosedXML.Excel;

namespace EasyLink.Core.Excel
{
    /// <summary>
    /// The one layout of the job template workbook that the provider writes and the validator and
    /// processor read: the download guid, client and period (with its dates) at the top, a header
    /// row, then one row per location; the allowed contractors, job types and seasons are listed on
    /// a second sheet.
    /// </summary>
    internal static class JobTemplateSheet
    {
        public const string TemplateSheet = "Job Templates";
        public const string ListSheet = "Lists";
        public const int GuidRow = 1;
        public const int ClientRow = 2;
        public const int PeriodRow = 3;
        public const int HeaderRow = 5;
        public const int ContractorColumn = 1;
        public const int JobTypeColumn = 2;
        public const int SeasonColumn = 3;
        public static readonly string[] Headers =
        {
            "Location ID", "Centre Code", "Job Type", "Season",
            "Visit 1 Date", "Visit 1 Contractor", "Visit 2 Date", "Visit 2 Contractor"
        };

        public static bool TryGetDate(IXLCell cell, out DateTime date)
        {
            if (cell.Value.IsDateTime)
            {
                date = cell.Value.GetDateTime();
                return true;
            }
            return DateTime.TryParse(cell.GetString(), CultureInfo.InvariantCulture, DateTimeStyles.None, out date);
        }

        /// <summary>
        /// WinterAndSummer templates have two visits, the others one.
        /// </summary>
        public static int Visits(EasyLink.Enum.Season season)
        {
            return season == EasyLink.Enum.Season.WinterAndSummer ? 2 : 1;
        }

        /// <summary>
        /// The filled-in rows: those that name a job type.
        /// </summary>
        public static IEnumerable<Row> Rows(IXLWorksheet sheet)
        {
            return sheet.RowsUsed()
                .Where(x => x.RowNumber() > HeaderRow && !x.Cell(3).IsEmpty())
                .Select(x => new Row(x));
        }

        public static List<string> List(IXLWorkbook workbook, int column)
        {
            return workbook.Worksheet(ListSheet).Column(column).CellsUsed().Skip(1).Select(x => x.GetString()).ToList();
        }

        public class Row
        {
            public IXLRow Cells;
            public string CentreCode => Cells.Cell(2).GetString().Trim();
            public string JobType => Cells.Cell(3).GetString().Trim();
            public string Season => Cells.Cell(4).GetString().Trim();

            public Row(IXLRow cells)
            {
                Cells = cells;
            }

            public IXLCell Date(int visit)
            {
                return Cells.Cell(3 + 2 * visit);
            }

            public string Contractor(int visit)
            {
                return Cells.Cell(4 + 2 * visit).GetString().Trim();
            }
        }
    }
}
