namespace ERPServer.Models.Dto
{
    /// <summary>
    /// The sign-in body: the user's name and password, and on a new sign-in (api/Relogin) the
    /// division, warehouse and fiscal year the user picks.
    /// </summary>
    public class ApplicationUser
    {
        public string username { get; set; }
        public string password { get; set; }
        public int isOffline { get; set; }
        public string division { get; set; }
        public string warehouse { get; set; }
        public string PhiscalId { get; set; }
        public string port { get; set; }
    }
}
