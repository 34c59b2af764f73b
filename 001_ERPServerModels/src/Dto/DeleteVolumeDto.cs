/*
 * Pairs GroupId with VolumeCode to pick the volume to delete.
 */
namespace ERPServer.Models.Dto
{
     public class DeleteVolumeDto
    {
        public string GroupId { get; set; }
        public string VolumeCode { get; set; }
    }
}
