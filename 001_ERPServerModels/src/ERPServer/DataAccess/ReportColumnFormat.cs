namespace ERPServer.DataAccess
{
    /// <summary>
    /// A report to run: its name in REPORTMASTER and its parameters as JSON text
    /// ({ "ACID": ..., "DATE1": ... }, named as the report's ProcParamVsReportParam names them).
    /// </summary>
    public class reportCheck
    {
        public string reportname { get; set; }
        public string reportparam { get; set; }
    }

    /// <summary>
    /// How one column of a report's grid is shown (table REPORTCOLUMNFORMAT, key REPORTNAME and
    /// MAPPINGNAME), as the report's reportGrid header describes it.
    /// </summary>
    public class ReportColumnFormat
    {
        public string REPORTNAME { get; set; }
        public string MAPPINGNAME { get; set; }
        public string TITLE { get; set; }
        public string TYPE { get; set; }
        public string WIDTH { get; set; }
        public int HIDDEN { get; set; }
        public int SNO { get; set; }
    }
}
