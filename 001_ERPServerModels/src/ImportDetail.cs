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

namespace ERPServer.Models
{
    /// <summary>
    /// The import details body of api/SaveImportDetails: ImportDetail under the name its route uses.
    /// </summary>
    public class ImportDetailsDto : ImportDetail
    {
    }
}
