namespace ERPServer.Models
{
    /// <summary>
    /// One metric of an incentive for a month (table INCENTIVE_METRICS, key METRICSID, YEAR, MONTH).
    /// </summary>
    public class IncentiveMetricsDto
    {
        public string METRICSID { get; set; }
        public string INCENTIVEID { get; set; }
        public string YEAR { get; set; }
        public int MONTH { get; set; }
        public string METRICNAME { get; set; }
        public decimal? TARGET { get; set; }
        public decimal? WEIGHTAGE { get; set; }
    }
}
