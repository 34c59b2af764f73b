namespace ERPServer.Models
{
    /// <summary>
    /// One outlet in a salesman's beat plan (table BEATPLAN): the outlet (ACID) that the salesman
    /// (SSMCODE) of a company visits on a beat, on a day of the week.
    /// </summary>
    public class OutletwiseBeat
    {
        public string COMPANYID { get; set; }
        public string SSMCODE { get; set; }
        public string BEAT { get; set; }
        public string ACID { get; set; }
        public string VISITDAY { get; set; }
    }
}
