using System;
using System.Collections.Concurrent;
namespace ERPServer.Models
{
    /// <summary>
    /// An Tree is a structure that encapsulate the addition of 'children'
    /// and 'ancestors' ID index arrays to recursive data-structures.
    /// </summary>
    public class ChannelTree
    {

        /// <summary>
        /// Sales-channel tree node. The resolved parent and children sit alongside the raw
        /// ParentChannelCode.
        /// </summary>
        public string ChannelName { get; set; }
        public string ChannelCode { get; set; }
        public string ParentChannelCode { get; set; }
        public ChannelTree PARENT { get; set; }
        public ChannelTree[] children { get; set; }
        public int[] ancestors { get; set; }
        public string ChannelType { get; set; }



    }

    /// <summary>
    /// Flat channel row with audit fields, in the form it is stored.
    /// </summary>
    public class ChannelHierarchy
    {

        public string ChannelCode { get; set; }
        public string ChannelName { get; set; }
        public string ParentChannelCode { get; set; }
        public string ChannelSubTypeCode { get; set; }
        /// <summary>
        /// Active flag. STAMP holds the time of the last change.
        /// </summary>
        public bool STATUS { get; set; }
        public DateTime STAMP { get; set; }
        public string CreatedBy { get; set; }
        public string UpdatedBy { get; set; }
        public string ChannelType { get; set; }

    }
   
}
