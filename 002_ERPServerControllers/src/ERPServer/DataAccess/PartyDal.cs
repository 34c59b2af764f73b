using Dapper;
using ImsPosLibraryCore.Models;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Threading.Tasks;

namespace ERPServer.DataAccess
{
    /// <summary>
    /// Party groups: the groups (TYPE 'G') of RMD_ACLIST, whose tree starts under "MI".
    /// </summary>
    public class PartyDal
    {
        /// <summary>
        /// The groups as rows of ACID, ACCODE, ACNAME, parent; on an error, no rows (the caller
        /// reads them before the status) and the message.
        /// </summary>
        public async Task<FunctionResponse> GetPartyGroup(ConnectingUser conUser)
        {
            try
            {
                using (var con = new SqlConnection(conUser.userConnectionString))
                {
                    var groups = await con.QueryAsync("SELECT ACID, ACCODE, ACNAME, PARENT parent FROM RMD_ACLIST WHERE TYPE = 'G' ORDER BY ACNAME");
                    return new FunctionResponse { status = "ok", result = groups };
                }
            }
            catch (Exception ex)
            {
                return new FunctionResponse { status = "error", result = new List<object>(), message = ex.Message };
            }
        }
    }
}
