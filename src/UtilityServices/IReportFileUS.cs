/*
 * Contract that returns a WorkBookResult for a report file ID.
 */
using EasyLink.Core.Excel.Providers;

namespace EasyLink.Core.ServiceLayer.UtilityServices
{
    public interface IReportFileUS
    {
        WorkBookResult getFile(int fileId);
    }
}
