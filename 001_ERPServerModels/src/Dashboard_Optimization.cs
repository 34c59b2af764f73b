/*
 * Plain record of dashboard entry fields, with no logic.
 */
using System;

namespace ERPServer.Models
{
  public  class Dashboard_Optimization
    {
        public int Id { get; set; }
        public string EndPoint { get; set; }
        /// <summary>
        /// Date1, Date2, SavedDate and SavedTime are non-nullable, so unset values read as
        /// DateTime.MinValue rather than null.
        /// </summary>
        public DateTime Date1 { get; set; }
        public DateTime Date2 { get; set; }
        public string Type { get; set; }
        public string Name { get; set; }
        public string Contribution { get; set; }
        /// <summary>
        /// Value and Contribution are strings, so numbers placed here keep whatever text format
        /// they were given.
        /// </summary>
        public string Value { get; set; }
        public int ReportMode { get; set; }
        public int Category { get; set; }
        public string Chart { get; set; }
        public DateTime SavedDate { get; set; }
        public DateTime SavedTime { get; set; }
        public string ITEMDESC { get; set; }
    }
}
