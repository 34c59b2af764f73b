/*
 * Holds one organization record with its own code, a parent code, PCL, address, SAPCode, orgType
 * and audit fields. Status is an int, and STAMP is a non-nullable DateTime that reads as
 * DateTime.MinValue when unset.
 */
using System;

namespace ERPServer.Models.Dto
{
    public class OrganizationHierarchyDto
    {
        public string OrgCode { get; set; }
        public string OrgName { get; set; }
        public string ParentOrgCode { get; set; }
        public string PCL { get; set; }
        public string OrgAddress { get; set; }
        public string SAPCode { get; set; }
        public string CreateBy { get; set; }
        public string UpdatedBy { get; set; }
        public DateTime STAMP { get; set; }
        public int Status { get; set; }
        public string orgType{ get; set; }
    }
}
