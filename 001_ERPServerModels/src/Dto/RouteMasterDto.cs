/*
 * Holds one route with its code, name, int status, audit fields, company id, distributor and
 * importer strings, and one bool for each weekday.
 */
using System;

namespace ERPServer.Models.Dto
{
    public class RouteMasterDto
    {
        public string RouteCode { get; set; }
        public string RouteName { get; set; }
        public int status { get; set; }
        public DateTime STAMP { get; set; }
        public string CreateBy { get; set; }
        public string UpdatedBy { get; set; }
        /// <summary>
        /// The weekday flags are independent and false by default, so a route that sets none has no
        /// day marked.
        /// </summary>
        public bool Sunday { get; set; }
        public bool Monday { get; set; }
        public bool Tuesday { get; set; }
        public bool Wednesday { get; set; }
        public bool Thursday { get; set; }
        public bool Friday { get; set; }
        public bool Saturday { get; set; }
        public string COMPANYID { get; set; }
        public string SelectedDistributor { get; set; }
        public string Importer { get; set; }
    }
}
