using System;
using Microsoft.AspNetCore.Http;

namespace ERPServer.Models
{
    /// <summary>
    /// An event, a notice or a group of them (tables EVENT, NOTICE, NOTICE_GROUP).
    /// </summary>
    public class NoticeModel
    {
        public int? ID { get; set; }
        public string TITLE { get; set; }
        public string DESCRIPTION { get; set; }
        public string GROUPNAME { get; set; }
        public DateTime? EVENTDATE { get; set; }
    }

    /// <summary>
    /// The form of api/saveNotice: the notice as JSON (NoticeModel) and its attached file.
    /// </summary>
    public class Notice
    {
        public string noticeDetails { get; set; }
        public IFormFile file { get; set; }
    }
}
