namespace ImsPosLibraryCore.Models
{
    /// <summary>
    /// The signed-in user of a request, with the connection string of the company database.
    /// </summary>
    public class ConnectingUser
    {
        public string user { get; set; }
        public string password { get; set; }
        public UserProfile userProfile { get; set; }
        public SystemSettings systemsettings { get; set; }
        public string userConnectionString { get; set; }
        public string MasterDBConnectionString { get; set; }
        public string CentralConnectionString { get; set; }
        public string ORDERSYNCURL { get; set; }
    }
}
