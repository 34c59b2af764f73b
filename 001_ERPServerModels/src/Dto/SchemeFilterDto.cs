/*
 * Carries scheme search values, a number, two dates held as text, a status, an approval and a file
 * name, all strings that are null until set.
 */
namespace ERPServer.Models.Dto
{
    public class SchemeFilterDto
    {
        public string SCHEMENO { get; set; }
        public string DATE1 { get; set; }
        public string DATE2 { get; set; }
        public string Status { get; set; }
        public string Approval { get; set; }
        public string fileName { get; set; }
    }

}
