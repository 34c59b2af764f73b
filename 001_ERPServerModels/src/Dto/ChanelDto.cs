/*
 * Describes one channel. Its parent is given both as Parent and as ParentChannelCode, and its
 * sub-type both as a code and as a name. It also has an int STATUS, a STAMP and audit user fields.
 */
using System;

namespace ERPServer.Models.Dto
{
    public class ChanelDto
    {
        public string ChannelCode { get; set; }
        public string ChannelName { get; set; }
        public string Parent { get; set; }
        public string ParentChannelCode { get; set; }
        public string ChannelSubTypeCode { get; set; }
        public int STATUS { get; set; }
        public DateTime STAMP { get; set; }
        public string CreateBy { get; set; }
        public string UpdatedBy { get; set; }
        public string ChannelType { get; set; }
        public string ChannelSubTypeName { get; set; }
    }
}
