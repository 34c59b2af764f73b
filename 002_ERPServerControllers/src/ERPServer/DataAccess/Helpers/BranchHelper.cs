using System.Threading.Tasks;
using ImsPosLibraryCore.Models;

namespace ERPServer.DataAccess.Helpers.BranchHelper
{
    /// <summary>
    /// The branch (company id) a signed-in user saves vouchers for.
    /// </summary>
    public static class BranchHelpers
    {
        public static Task<string> GetUserBranchId(ConnectingUser user)
        {
            return Task.FromResult(user.userProfile?.CompanyInfo?.COMPANYID);
        }
    }
}
