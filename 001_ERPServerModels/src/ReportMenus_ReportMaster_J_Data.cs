using System.Collections.ObjectModel;

namespace ERPServer.Models
{
    /// <summary>
    /// Report Viewer - Common Api - Data Mapping Using Json Viewer
    /// </summary>
    public partial class ReportMenus_ReportMaster_J_Data
    {
        /// <summary>
        /// Public fields, not properties (ReportMenus_DataList stands in ReportMaster_J.cs); Newtonsoft.Json
        /// still serializes them, and they stay null unless assigned.
        /// </summary>
        public ObservableCollection<ReportMaster_J> ReportMaster_J_DataList;
    }
}
