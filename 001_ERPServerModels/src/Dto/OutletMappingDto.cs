/*
 * Pairs a parent id with a list of retail entries, and the list stays null until assigned.
 */
using System.Collections.Generic;

namespace ERPServer.Models.Dto
{
    public class OutletMappingDto
    {
        public string ParentId { get; set; }
        public List<retail> retail { get; set; }
    }
}
