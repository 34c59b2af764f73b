/*
 * Holds one sales organization as an int id, a name, an address and a parent given as a string.
 */
namespace ERPServer.Models.Dto
{
    public   class SalesOrganizationDto
    {
        public int Id { get; set; }
        public string  Name { get; set; }
        public string Address { get; set; }
        public string Parent { get; set; }
    }
}
