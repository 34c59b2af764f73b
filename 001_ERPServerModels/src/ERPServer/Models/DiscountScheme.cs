using System;

namespace ERPServer.Models
{
    /// <summary>
    /// A discount schedule: a rate that holds between two dates and times (table DISCOUNTSCHEDULE,
    /// key ScheduleID).
    /// </summary>
    public class DiscountScheme
    {
        public int? ScheduleID { get; set; }
        public string ScheduleName { get; set; }
        public decimal? DiscountRate { get; set; }
        public DateTime? DateStart { get; set; }
        public DateTime? DateEnd { get; set; }
        public string TimeStart { get; set; }
        public string TimeEnd { get; set; }
        public int? Status { get; set; }
    }
}
