/*
 * Describes a report for a client: a title, an endpoint string, a page size, a button flag, and
 * lists of column and action descriptors, with actionKeys coming from ERPServer.Models.
 */
using System.Collections.Generic;
using ERPServer.Models;
namespace PensionDistribution.DataAccess
{
    public class DynmicReportParam
    {
        public string  title { get; set; }
        public string apiEndpoints { get; set; }
        
        public int pageSize { get; set; }
        public bool showActionButton { get; set; }
        /// <summary>
        /// Both lists are null until assigned, not empty.
        /// </summary>
        public List<DynamicReportColumns> columns { get; set; }
        public List<actionKeys> actionKeys { get; set; }
    }

    public class DynamicReportColumns
    {
        public bool disabled { get; set; }
        public string label { get; set; }
        public string name { get; set; }
        /// <summary>
        /// options maps names to untyped values and value is object, so any type can be stored and
        /// readers must cast.
        /// </summary>
        public Dictionary<string, object> options { get; set; }
        public string placeholder { get; set; }
        public string type { get; set; }
        public object value { get; set; }
        public string inputname { get; set; }
        public string inputid { get; set; }
        public string cssClass { get; set; }
    }
}
