/*
 * Names the size to remove as a GroupId plus SizeCode pair.
 */
namespace ERPServer.Models.Dto
{
    public class DeleteSizeDto
    {
        public string GroupId { get; set; }
        public string SizeCode { get; set; }
    }
}
