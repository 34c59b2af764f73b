/*
 * Lists, finds and saves vehicles through the DbConnectionInfo helpers, with the list and the
 * lookup sharing one SELECT.
 */
using Dapper;
using ImsPosLibraryCore.Models;
using System.Threading.Tasks;

namespace ERPServer.DataAccess
{
    /// <summary>
    /// The vehicle register (table VEHICLE, key VEHICLEID, numbered by the database).
    /// </summary>
    public class VehicleRegistryDAL
    {
        /// <summary>
        /// The base SELECT has no WHERE or ORDER BY; the list orders it by VEHICLENO and the lookup
        /// filters it by VEHICLEID.
        /// </summary>
        private const string VehicleQuery = "SELECT [VEHICLEID], [VEHICLENO], [VEHICLENAME], [VEHICLETYPE], [CAPACITY], [STATUS] FROM [dbo].[VEHICLE]";
        private readonly DbConnectionInfo _dbConnectionInfo;

        public VehicleRegistryDAL(DbConnectionInfo dbConnectionInfo)
        {
            _dbConnectionInfo = dbConnectionInfo;
        }

        public Task<FunctionResponse> getAllVehicleList(ConnectingUser conUser)
        {
            return _dbConnectionInfo.getList(conUser, VehicleQuery + " ORDER BY [VEHICLENO]");
        }

        /// <summary>
        /// queryObj is { data: { VEHICLEID } } or the bare { VEHICLEID }.
        /// </summary>
        public Task<FunctionResponse> getVehicleFromID(ConnectingUser conUser, object queryObj)
        {
            return _dbConnectionInfo.Run(conUser, async con =>
            {
                // RequestBody.Value pulls VEHICLEID out of the body, and the row is read as a
                // dynamic object; QueryFirstOrDefaultAsync gives null when no vehicle matches.
                var vehicle = await con.QueryFirstOrDefaultAsync(VehicleQuery + " WHERE [VEHICLEID] = @VEHICLEID", new { VEHICLEID = RequestBody.Value(queryObj, "VEHICLEID") });
                // That null becomes "Vehicle not found" rather than an ok with no result.
                if (vehicle == null)
                    return new FunctionResponse { status = "error", result = "Vehicle not found" };
                return new FunctionResponse { status = "ok", result = vehicle };
            });
        }

        public Task<FunctionResponse> SaveVehicle(ConnectingUser conUser, object param)
        {
            // The body goes on untyped, with VEHICLEID as the key column and "Vehicle" as the
            // label.
            return _dbConnectionInfo.SaveInDatabase(conUser, param, "[dbo].[VEHICLE]", "VEHICLEID", "Vehicle");
        }
    }
}
