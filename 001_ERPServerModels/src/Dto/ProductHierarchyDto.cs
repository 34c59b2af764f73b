/*
 * Holds one hierarchy node as an int id, a name and a parent given as a string.
 */
namespace ERPServer.Models.Dto
{
    public class ProductHierarchyDto
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Parent { get; set; }
    }
}
