/*
 * Flat holder for one area row: an int id plus three text fields.
 */
namespace ERPServer.Models.Dto
{
    public class AreaDto
    {
        public int AREA_ID { get; set; }
        public string AREA_NAME { get; set; }
        public string AREASNAME { get; set; }
        public string AREA_CODE { get; set; }
    }
}
