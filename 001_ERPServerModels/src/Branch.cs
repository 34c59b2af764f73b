/*
 * Carries nine string properties, each null until set; PARENTBRANCHID is plain text and keeps no
 * link to another Branch object.
 */
namespace ERPServer.Models
{
    public class Branch
    {
        public string BRANCHID { get; set; }
        public string NAME { get; set; }
        public string DIVISION { get; set; }
        public string TYPE { get; set; }
        public string BRANCH { get; set; }
        public string COMNAME { get; set; }
        public string COMADD { get; set; }
        public string REMARKS { get; set; }
        public string PARENTBRANCHID { get; set; }

    }
    
}
