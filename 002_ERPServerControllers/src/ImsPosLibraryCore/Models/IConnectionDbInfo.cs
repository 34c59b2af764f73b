namespace ImsPosLibraryCore.Models
{
    /// <summary>
    /// The connection of a request and the shared save helpers (ERPServer.Helpers.ConnectionDbInfo);
    /// its callers take it by injection and call nothing on it yet.
    /// </summary>
    public interface IConnectionDbInfo
    {
    }
}
