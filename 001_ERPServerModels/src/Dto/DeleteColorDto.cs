/*
 * Identifies a color to delete by its GroupId and ColorCode pair.
 */
namespace ERPServer.Models.Dto
{
    public class DeleteColorDto
    {
        public string GroupId { get; set; }
        public string ColorCode { get; set; }
    }
}
