/*
 * Holds one organization type, a code and a name, with an int status and creator, updater and
 * timestamp fields.
 */
using System;

namespace ERPServer.Models.Dto
{
    public class OrganizationTypeMasterDto
    {
        public string OrgTypeCode { get; set; }
        public string OrgTypeName { get; set; }
        public string CreateBy { get; set; }
        public string UpdatedBy { get; set; }
        public DateTime STAMP { get; set; }
        public int Status { get; set; }
    }
}
