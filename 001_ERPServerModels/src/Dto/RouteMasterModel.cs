/*
 * Holds the same route fields as RouteMasterDto, code, name, status, audit data, company id and
 * seven weekday flags, but without the distributor and importer values.
 */
using System;

namespace ERPServer.Models.Dto
{
    public class RouteMasterModel
    {
        public string RouteCode { get; set; }
        public string RouteName { get; set; }
        public int status { get; set; }
        public DateTime STAMP { get; set; }
        public string CreateBy { get; set; }
        public string UpdatedBy { get; set; }
        /// <summary>
        /// Each flag is false unless it is set.
        /// </summary>
        public bool Sunday { get; set; }
        public bool Monday { get; set; }
        public bool Tuesday { get; set; }
        public bool Wednesday { get; set; }
        public bool Thursday { get; set; }
        public bool Friday { get; set; }
        public bool Saturday { get; set; }
        public string COMPANYID { get; set; }
    }
}
