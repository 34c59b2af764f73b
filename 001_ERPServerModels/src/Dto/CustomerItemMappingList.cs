/*
 * Holds one mapping row of three string codes, each null until set.
 */
namespace ERPServer.Models.Dto
{
    public class CustomerItemMappingList
    {
       public string DBCODE { get; set; }
       public string SDCODE { get; set; }
       public string BrandId { get; set; }
    }
}
