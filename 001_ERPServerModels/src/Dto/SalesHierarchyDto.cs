/*
 * Holds one sales hierarchy node as an int id, a name and a parent given as a string.
 */
namespace ERPServer.Models.Dto
{
    public  class SalesHierarchyDto
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Parent { get; set; }
    }
}
