/*
 * Looks up a stored report file by id through the injected reader and returns its bytes in a
 * WorkBookResult, with a flag telling whether any bytes were found.
 */
using EasyLink.Core.CQRS;
using EasyLink.Core.Excel.Providers;
using EasyLink.Doc.DomainModel;

namespace EasyLink.Core.ServiceLayer.UtilityServices
{
    public class ReportFileUS : IReportFileUS
    {
        private IReader<ReportFile> _rfReader;

        public ReportFileUS(IReader<ReportFile> rfReader)
        {
            _rfReader = rfReader;
        }

        /// <summary>
        /// The stored file; status is false when there is none.
        /// </summary>
        public WorkBookResult getFile(int fileId)
        {
            var file = _rfReader.GetById(fileId);
            // A row that exists but holds no ReportData also gives status false and null bytes, so
            // callers cannot tell "no row" from "empty row".
            return new WorkBookResult { status = file != null && file.ReportData != null, bytes = file != null ? file.ReportData : null };
        }
    }
}
