using System.Data.Common;

namespace ERPServer.Models
{
    /// <summary>
    /// Has no members, so any JSON body binds to it with nothing kept.
    /// </summary>
    public class ImportDetail
    {
    }
}
