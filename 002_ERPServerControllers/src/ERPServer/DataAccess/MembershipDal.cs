/*
 * Lists, reads, saves and deletes membership categories, mapping rows onto the Membership model.
 * Both single reads go through the private Read helper, which appends a WHERE clause to the shared
 * column list and turns a missing row into an error response. List and save are handed to
 * DbConnectionInfo's generic helpers with the MEMBERSHIP table and its MembershipID key.
 */
using Dapper;
using ImsPosLibraryCore.BusinessModels;
using ImsPosLibraryCore.Models;
using System.Threading.Tasks;

namespace ERPServer.DataAccess
{
    /// <summary>
    /// Membership categories (table MEMBERSHIP, key MembershipID, an identity).
    /// </summary>
    public class MembershipDal
    {
        private const string MembershipQuery = "SELECT [MembershipID], [MembershipName], [Description], [Discount], [MinimumPoints], [STATUS] FROM [dbo].[MEMBERSHIP]";
        private readonly DbConnectionInfo _dbConnectionInfo;

        public MembershipDal(DbConnectionInfo dbConnectionInfo)
        {
            _dbConnectionInfo = dbConnectionInfo;
        }

        public Task<FunctionResponse> getMembershipList(ConnectingUser conUser)
        {
            return _dbConnectionInfo.getList<Membership>(conUser, MembershipQuery + " ORDER BY [MembershipName]");
        }

        public Task<FunctionResponse> saveMembership(ConnectingUser conUser, FunctionRequest<Membership> param)
        {
            return _dbConnectionInfo.SaveInDatabase(conUser, param, "[dbo].[MEMBERSHIP]", "MembershipID", "Membership");
        }

        /// <summary>
        /// The membership of the name queryObj's data holds.
        /// </summary>
        public Task<FunctionResponse> getMembership(ConnectingUser conUser, FunctionRequest<Membership> queryObj)
        {
            // The anonymous object takes its property name from the member, so it binds to
            // @MembershipName; a null queryObj or data gives a null parameter rather than an
            // exception.
            return Read(conUser, " WHERE [MembershipName] = @MembershipName", new { queryObj?.data?.MembershipName });
        }

        /// <summary>
        /// The membership of the MembershipID queryObj's data holds.
        /// </summary>
        public Task<FunctionResponse> getMembershipMaster(ConnectingUser conUser, FunctionRequest<Membership> queryObj)
        {
            // Same binding as above, here by the MembershipID key instead of the name.
            return Read(conUser, " WHERE [MembershipID] = @MembershipID", new { queryObj?.data?.MembershipID });
        }

        /// <summary>
        /// where must begin with a space and be a whole WHERE clause, since it is concatenated
        /// straight after the FROM of MembershipQuery.
        /// </summary>
        private Task<FunctionResponse> Read(ConnectingUser conUser, string where, object param)
        {
            return _dbConnectionInfo.Run(conUser, async con =>
            {
                var membership = await con.QueryFirstOrDefaultAsync<Membership>(MembershipQuery + where, param);
                if (membership == null)
                    return new FunctionResponse { status = "error", result = "Membership not found" };
                return new FunctionResponse { status = "ok", result = membership };
            });
        }

        public Task<FunctionResponse> deleteMembershipMaster(ConnectingUser conUser, FunctionRequest<Membership> queryObj)
        {
            return _dbConnectionInfo.Run(conUser, async con =>
            {
                // ExecuteAsync returns the affected row count, so 0 means no row had that
                // MembershipID and the caller gets an error instead of a success message.
                int rows = await con.ExecuteAsync("DELETE FROM [dbo].[MEMBERSHIP] WHERE [MembershipID] = @MembershipID", new { queryObj?.data?.MembershipID });
                if (rows == 0)
                    return new FunctionResponse { status = "error", result = "Membership not found" };
                return new FunctionResponse { status = "ok", result = "Membership deleted" };
            });
        }
    }
}
