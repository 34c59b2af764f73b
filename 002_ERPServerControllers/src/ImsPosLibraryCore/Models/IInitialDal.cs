namespace ImsPosLibraryCore.Models
{
    /// <summary>
    /// Reads DbConnection.txt and COMPANY_DATABASE_INFO and builds the connection strings of the
    /// master and the company databases (ERPServer.Helpers.InitialDal).
    /// </summary>
    public interface IInitialDal
    {
        string DATABASE { get; }
        string SERVER { get; }
        string GetInitialConnection();
        string getDomainConnectionString();
        string getOfflineConnectionString();
        string getMasterDbConnectionString();
        string getCentralConnectionString();
        string GetCurrentCompanyIdFromDomain();
        string Encrypt(string txtValue, string Key = "ENCRYPTION_KEY_PLACEHOLDER");
    }
}
