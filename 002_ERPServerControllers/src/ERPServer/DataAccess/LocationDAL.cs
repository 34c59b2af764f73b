/*
 * Keeps the LOCATION table, keyed by NAME. Saves go through SaveInDatabase, and deletes and single
 * reads match on NAME. Two list queries return bare strings: the names of one TYPE and the
 * distinct groups.
 */
using Dapper;
using ImsPosLibraryCore.Models;
using System.Threading.Tasks;

namespace ERPServer.DataAccess
{
    /// <summary>
    /// Locations (table LOCATION, key NAME), each of a TYPE and in a LOCATIONGROUP.
    /// </summary>
    public class LocationDAL
    {
        /// <summary>
        /// Columns mapped into Location by getLocationByName.
        /// </summary>
        private const string LocationQuery = "SELECT [NAME], [TYPE], [LOCATIONGROUP], [ADDRESS] FROM [dbo].[LOCATION]";
        private readonly DbConnectionInfo _dbConnectionInfo;

        public LocationDAL(DbConnectionInfo dbConnectionInfo)
        {
            _dbConnectionInfo = dbConnectionInfo;
        }

        public Task<FunctionResponse> saveLocation(ConnectingUser conUser, FunctionRequest<Location> param)
        {
            // Insert or update is left to SaveInDatabase, given the table, NAME as the key column
            // and the name Location.
            return _dbConnectionInfo.SaveInDatabase(conUser, param, "[dbo].[LOCATION]", "NAME", "Location");
        }

        /// <summary>
        /// deleteObj is { data: { NAME } } or the bare { NAME }.
        /// </summary>
        public Task<FunctionResponse> deleteLocation(ConnectingUser conUser, object deleteObj)
        {
            return _dbConnectionInfo.Run(conUser, async con =>
            {
                // Zero rows deleted means no location has that NAME, which is reported as an
                // error.
                int rows = await con.ExecuteAsync("DELETE FROM [dbo].[LOCATION] WHERE [NAME] = @NAME", new { NAME = RequestBody.Value(deleteObj, "NAME") });
                if (rows == 0)
                    return new FunctionResponse { status = "error", result = "Location not found" };
                return new FunctionResponse { status = "ok", result = "Location deleted" };
            });
        }

        public Task<FunctionResponse> getLocationByName(ConnectingUser conUser, string name)
        {
            return _dbConnectionInfo.Run(conUser, async con =>
            {
                var location = await con.QueryFirstOrDefaultAsync<Location>(LocationQuery + " WHERE [NAME] = @name", new { name });
                // A missing name is an error answer rather than a null result.
                if (location == null)
                    return new FunctionResponse { status = "error", result = "Location not found" };
                return new FunctionResponse { status = "ok", result = location };
            });
        }

        public Task<FunctionResponse> getLocationNameList(ConnectingUser conUser, string TYPE)
        {
            // getList<string> maps the single NAME column straight to strings.
            return _dbConnectionInfo.getList<string>(conUser, "SELECT [NAME] FROM [dbo].[LOCATION] WHERE [TYPE] = @TYPE ORDER BY [NAME]", new { TYPE });
        }

        public Task<FunctionResponse> getLocationGroupList(ConnectingUser conUser)
        {
            // Locations with no group are skipped, and each group appears once.
            return _dbConnectionInfo.getList<string>(conUser, "SELECT DISTINCT [LOCATIONGROUP] FROM [dbo].[LOCATION] WHERE [LOCATIONGROUP] IS NOT NULL ORDER BY [LOCATIONGROUP]");
        }
    }
}
