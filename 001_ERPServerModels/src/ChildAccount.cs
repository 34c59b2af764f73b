/*
 * Flat record of account fields: mostly strings, plus HASSUBLEDGER as an int, ISACTIVE as a bool
 * and two nullable dates.
 */
using System;
using System.Data.Sql;
using System.Data.SqlClient;
using System.Data.Common;

using System.Collections.Concurrent;
namespace ERPServer.Models
{
    public class ChildAccount
    {
        public string CACID { get; set; }
        public string ACID { get; set; }
        public string ACNAME { get; set; }
        public string PARENT { get; set; }
        public string TYPE { get; set; }
        public string ACTYPE { get; set; }
        public string MAPID { get; set; }
        public string MCAT { get; set; }
       
        /// <summary>
        /// HASSUBLEDGER is an int rather than a bool, so any value can be stored, and 0 is the
        /// default.
        /// </summary>
        public int HASSUBLEDGER { get; set; }
        
        public string VATNO { get; set; }
        public string GSTNO { get; set; }
        public string ADHARNO { get; set; }
        public string shortname { get; set; }
        public string ACCODE { get; set; }
        public string Address { get; set; }
        
        public bool ISACTIVE { get; set; }
        /// <summary>
        /// EDATE and UPDATEDDATE are nullable, so an unset date is null rather than
        /// DateTime.MinValue.
        /// </summary>
        public DateTime? EDATE { get; set; }
        public DateTime? UPDATEDDATE { get; set; }


    }
}
