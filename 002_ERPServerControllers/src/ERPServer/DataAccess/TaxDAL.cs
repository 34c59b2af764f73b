/*
 * Reads and saves item taxes, and serves the lists of places and of activity-log values used as
 * filters. Each method hands one SQL statement to a DbConnectionInfo helper for the caller's
 * database. Optional filters are written as (@x IS NULL OR column = @x), so a null argument widens
 * the query instead of emptying it. The class keeps no state beyond the shared helper.
 */
using Dapper;
using ERPServer.Models;
using ERPServer.Models.Dto;
using ImsPosLibraryCore.Models;
using System.Threading.Tasks;

namespace ERPServer.DataAccess
{
    /// <summary>
    /// Item taxes by state (table TAX, key ID); the place look-ups (STATE, DISTRICT, MUNICIPALITY,
    /// PCL, SAPID); and the users, forms, hosts and actions that USERACTIVITYLOG holds, to filter
    /// the activity log by.
    /// </summary>
    public class TaxDAL
    {
        /// <summary>
        /// The column list is shared by the MCODE lookup, which appends its own WHERE and ORDER BY,
        /// and by the paged list, which passes it bare.
        /// </summary>
        private const string TaxQuery = "SELECT ID, MCODE, DESCRIPTION, PRODUCTHEIRARCHYLEVEL, HSNCODE, PCL, TAX, TAXGROUP, STATE, STATUS, STAMP, CreateBy, UpdatedBy FROM TAX";
        private readonly DbConnectionInfo _dbConnectionInfo;

        public TaxDAL(DbConnectionInfo dbConnectionInfo)
        {
            _dbConnectionInfo = dbConnectionInfo;
        }

        public Task<FunctionResponse> saveTax(ConnectingUser user, GenericBody<Tax> param)
        {
            // Saves into TAX keyed on ID, with "Tax" as the label the helper is given.
            return _dbConnectionInfo.SaveInDatabase(user, param, "TAX", "ID", "Tax");
        }

        /// <summary>The item's taxes, of one state where STATE is given.</summary>
        public Task<FunctionResponse> getTaxFromMCODE(ConnectingUser user, GenericBody<Tax> param)
        {
            // The ?. chain sends NULLs instead of throwing when the body or its data is missing. A
            // NULL STATE returns every state's rows, while a NULL MCODE matches no row, since
            // MCODE = NULL is never true under SQL Server's default ANSI_NULLS.
            return _dbConnectionInfo.getList(user, TaxQuery + " WHERE MCODE = @MCODE AND (@STATE IS NULL OR STATE = @STATE) ORDER BY STATE", new { param?.data?.MCODE, param?.data?.STATE });
        }

        public Task<FunctionResponse> getTaxPagedList(ConnectingUser user, int currentPage, int maxResultCount, string sort, string filters)
        {
            return _dbConnectionInfo.getPagedList(user, TaxQuery, currentPage, maxResultCount, sort, filters, "MCODE");
        }

        public Task<FunctionResponse> getStates(ConnectingUser user)
        {
            return _dbConnectionInfo.getList(user, "SELECT StateCode, StateName, InputStateCode, STATUS FROM STATE ORDER BY StateName");
        }

        public Task<FunctionResponse> getStatesPagedList(ConnectingUser user, int currentPage, int maxResultCount, string sort, string filters)
        {
            return _dbConnectionInfo.getPagedList(user, "SELECT StateCode, StateName, InputStateCode, STATUS FROM STATE", currentPage, maxResultCount, sort, filters, "StateName");
        }

        public Task<FunctionResponse> getSapPagedList(ConnectingUser user, int currentPage, int maxResultCount, string sort, string filters)
        {
            return _dbConnectionInfo.getPagedList(user, "SELECT SAPID, CATEGORY FROM SAPID", currentPage, maxResultCount, sort, filters, "SAPID");
        }

        public Task<FunctionResponse> getPCL(ConnectingUser user)
        {
            return _dbConnectionInfo.getList(user, "SELECT PCL, PCLNAME, STATUS FROM PCL ORDER BY PCLNAME");
        }

        /// <summary>The districts, of one state where statecode is given.</summary>
        public Task<FunctionResponse> getDistrict(ConnectingUser user, string statecode)
        {
            // Only null widens the list: an empty string is compared as it is and matches only
            // districts whose StateCode is empty.
            return _dbConnectionInfo.getList(user, "SELECT DistrictId, DistrictName, StateCode FROM DISTRICT WHERE (@statecode IS NULL OR StateCode = @statecode) ORDER BY DistrictName", new { statecode });
        }

        public Task<FunctionResponse> getMunicipality(ConnectingUser user, int DistrictId)
        {
            return _dbConnectionInfo.getList(user, "SELECT MunicipalityId, MunicipalityName, DistrictId FROM MUNICIPALITY WHERE DistrictId = @DistrictId ORDER BY MunicipalityName", new { DistrictId });
        }

        public Task<FunctionResponse> getMunicipality(ConnectingUser user, string district_id)
        {
            // The string form parses the id and reuses the int overload: "12" and " 12 " both
            // query district 12. Null, "" or "12a" return an error response without opening a
            // connection.
            return int.TryParse(district_id, out int id)
                ? getMunicipality(user, id)
                : Task.FromResult(new FunctionResponse { status = "error", result = "Invalid district_id" });
        }

        public Task<FunctionResponse> getUsersFromLog(ConnectingUser user)
        {
            // DISTINCT lists each user once, however many log rows they have; the three queries
            // below filter the same log by USERNAME.
            return _dbConnectionInfo.getList(user, "SELECT DISTINCT USERNAME FROM USERACTIVITYLOG ORDER BY USERNAME");
        }

        /// <summary>The forms in the log, of one user where userID is given (as are the hosts and actions below).</summary>
        public Task<FunctionResponse> getFormNameFromLog(ConnectingUser user, string userID)
        {
            // A null userID gives the forms of every user in the log.
            return _dbConnectionInfo.getList(user, "SELECT DISTINCT FORMNAME FROM USERACTIVITYLOG WHERE (@userID IS NULL OR USERNAME = @userID) ORDER BY FORMNAME", new { userID });
        }

        public Task<FunctionResponse> getHostNameFromLog(ConnectingUser user, string userID)
        {
            return _dbConnectionInfo.getList(user, "SELECT DISTINCT HOSTNAME FROM USERACTIVITYLOG WHERE (@userID IS NULL OR USERNAME = @userID) ORDER BY HOSTNAME", new { userID });
        }

        public Task<FunctionResponse> getActionFromLog(ConnectingUser user, string userID)
        {
            return _dbConnectionInfo.getList(user, "SELECT DISTINCT ACTIVITY FROM USERACTIVITYLOG WHERE (@userID IS NULL OR USERNAME = @userID) ORDER BY ACTIVITY", new { userID });
        }
    }
}
