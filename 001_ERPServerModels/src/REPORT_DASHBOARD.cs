/*
 * One dashboard row: four strings plus ReportMode and Category ints, which default to 0.
 */
namespace ERPServer.Models
{
  public  class REPORT_DASHBOARD
    {
        public string EndPoint { get; set; }
        public string CHART { get; set; }
        public string DESCRIPTION { get; set; }
        public string VALUE { get; set; }
        public int ReportMode { get; set; }
        public int Category { get; set; }
    }
}
