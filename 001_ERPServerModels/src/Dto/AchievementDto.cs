/*
 * Carries one target record keyed by SSMCODE and a FromDate to ToDate range. The three target
 * amounts are nullable decimals, so a missing target stays null instead of becoming zero. BillSold
 * and LineSold are kept as strings.
 */
using System;

namespace ERPServer.Models.Dto
{
    public class AchievementDto
    {
        public string SSMCODE { get; set; }
        public string SSMNAME { get; set; }
        public DateTime FromDate { get; set; }
        public DateTime ToDate { get; set; }
        public decimal? SalesValueTarget { get; set; }
        public string Div { get; set; }
        public decimal? EDGETarget { get; set; }
        public string COMPANYID { get; set; }
        public string TargetID { get; set; }
        public string SM { get; set; }
        public string BillSold { get; set; }
        public string LineSold { get; set; }
        public int status { get; set; }
        public decimal? ECOTarget { get; set; }
    }
}
