namespace ERPServer.DataAccess
{
    /// <summary>
    /// A location of a type, in a group (table LOCATION, key NAME).
    /// </summary>
    public class Location
    {
        public string NAME { get; set; }
        public string TYPE { get; set; }
        public string LOCATIONGROUP { get; set; }
        public string ADDRESS { get; set; }
    }
}
