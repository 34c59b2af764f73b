/*
 * Gives branch and company data to the controllers through DbConnectionInfo. Branch reads reuse
 * the BranchQuery column list, either ordered by NAME or filtered to one BRANCHID. Companies are
 * returned only as a paged list. Saving a branch is passed to SaveInDatabase with the BRANCHID
 * key.
 */
using Dapper;
using ERPServer.Models;
using ImsPosLibraryCore.Models;
using Newtonsoft.Json.Linq;
using System.Threading.Tasks;

namespace ERPServer.DataAccess
{
    /// <summary>
    /// Branches (table BRANCH, key BRANCHID) and the companies.
    /// </summary>
    public class BranchDAL
    {
        /// <summary>
        /// Both getBranchList and getBranch read this column list into Branch objects, so a column
        /// added here needs a matching member.
        /// </summary>
        private const string BranchQuery = "SELECT [BRANCHID], [NAME], [DIVISION], [TYPE], [BRANCH], [COMNAME], [COMADD], [REMARKS], [PARENTBRANCHID] FROM [dbo].[BRANCH]";
        private readonly DbConnectionInfo _dbConnectionInfo;

        public BranchDAL(DbConnectionInfo dbConnectionInfo)
        {
            _dbConnectionInfo = dbConnectionInfo;
        }

        public Task<FunctionResponse> getBranchList(ConnectingUser conUser)
        {
            return _dbConnectionInfo.getList<Branch>(conUser, BranchQuery + " ORDER BY [NAME]");
        }

        public Task<FunctionResponse> getCompanyPagedList(ConnectingUser conUser, int currentPage, int maxResultCount, string sort, string filters)
        {
            // Companies come from the COMPANY table, and NAME is the column name handed to
            // getPagedList.
            return _dbConnectionInfo.getPagedList(conUser, "SELECT [COMPANYID], [NAME], [ORG_TYPE], [INITIAL], [PhiscalID], [ADDRESS], [TELA], [VATNO] FROM [dbo].[COMPANY]", currentPage, maxResultCount, sort, filters, "NAME");
        }

        /// <summary>
        /// queryObj is { data: { BRANCHID } }.
        /// </summary>
        public Task<FunctionResponse> getBranch(ConnectingUser conUser, object queryObj)
        {
            return _dbConnectionInfo.Run(conUser, async con =>
            {
                // The body is converted to a JObject and only its "data" member is read.
                var data = JObject.FromObject(queryObj)["data"];
                // A missing data member or BRANCHID gives a null key, which matches no row and
                // ends in "Branch not found".
                var branch = await con.QueryFirstOrDefaultAsync<Branch>(BranchQuery + " WHERE [BRANCHID] = @BRANCHID", new { BRANCHID = (string)data?["BRANCHID"] });
                if (branch == null)
                    return new FunctionResponse { status = "error", result = "Branch not found" };
                return new FunctionResponse { status = "ok", result = branch };
            });
        }

        public Task<FunctionResponse> saveBranch(ConnectingUser conUser, RequestDto<Branch> param)
        {
            return _dbConnectionInfo.SaveInDatabase(conUser, param, "[dbo].[BRANCH]", "BRANCHID", "Branch");
        }
    }
}
