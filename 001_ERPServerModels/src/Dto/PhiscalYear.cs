using System;

namespace ERPServer.Models.Dto
{
    /// <summary>
    /// Selects a fiscal year for a user.
    /// </summary>
    public class PhiscalYear
    {
        public string PhiscalID { get; set; }
        public string user { get; set; }
    }
    /// <summary>
    /// The id and the start and end dates of a fiscal year.
    /// </summary>
    public class phiscalYearInfo
    {
        public string PhiscalID { get; set; }
        public DateTime BeginDate { get; set; }
        public DateTime EndDate { get; set; }
    }
}
