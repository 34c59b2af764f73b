using System.Threading.Tasks;
using ERPServer.DataAccess;
using ImsPosLibraryCore.Models;

namespace ReportLibrary.Interface
{
    /// <summary>
    /// Runs reports of REPORTMASTER (ReportDal implements it).
    /// </summary>
    public interface IReportLibraryService
    {
        Task<FunctionResponse> GetReportsDynamically(ConnectingUser user, reportCheck param);
        Task<FunctionResponse> downloadAllReportInExcelFormat(ConnectingUser user, reportCheck param);
    }
}
