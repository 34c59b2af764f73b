using System;
using System.Collections.Generic;

namespace ERPServer.Models
{
    /// <summary>
    /// A day of the leave calendar (table LEAVE_CALENDAR), set for a level: a HQ or a distributor.
    /// </summary>
    public class LeaveMasterCalenderDto
    {
        public string LEVELID { get; set; }
        public string PhiscalID { get; set; }
        public DateTime? CALENDERDATE { get; set; }
        public int MONTH { get; set; }
        public int YEAR { get; set; }
        public string DAYTYPE { get; set; }
        public string REMARKS { get; set; }

        /// <summary>
        /// The body of api/save-calender-valretec: the days, for every HQ and distributor listed.
        /// </summary>
        public class SaveCalenderMaster
        {
            public string mode { get; set; }
            public List<string> hqList { get; set; }
            public List<string> distributorList { get; set; }
            public List<LeaveMasterCalenderDto> leaveMasterCalenders { get; set; }
        }
    }
}
