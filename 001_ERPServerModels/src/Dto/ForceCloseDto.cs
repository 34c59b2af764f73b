/*
 * Carries a VCHRNO to close, with free-text REMARKS for the close.
 */
namespace ERPServer.Models.Dto
{
    public class ForceCloseDto
    {
        public string VCHRNO { get; set; }
        public string REMARKS { get; set; }
    }
}
