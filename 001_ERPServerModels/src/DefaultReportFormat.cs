/*
 * Describes one report entry: its display and report names, a previous report name, a procedure
 * name, the project it belongs to and a query string.
 */
using Microsoft.AspNetCore.Http;

namespace ERPServer.Models
{
    public class DefaultReportFormat
    {
        public string DisplayName { get; set; }
        public string ReportName { get; set; }
        public string ProcName { get; set; }
        public string OldReportName { get; set; }
        public string Project { get; set; }
        public string REPORTQUERY { get; set; }
    }
    
}
