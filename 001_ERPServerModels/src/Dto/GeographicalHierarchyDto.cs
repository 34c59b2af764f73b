/*
 * One node of a location hierarchy, linked upward through the PARENT string, with an int Id and a
 * separate CODE.
 */
namespace ERPServer.Models.Dto
{
    public class GeographicalHierarchyDto
    {
        public int Id { get; set; }
        public string NAME { get; set; }
        public string PARENT { get; set; }
        public string PCL { get; set; }
        public string Type { get; set; }
        public string Route { get; set; }
        public string CODE { get; set; }
    }
}
