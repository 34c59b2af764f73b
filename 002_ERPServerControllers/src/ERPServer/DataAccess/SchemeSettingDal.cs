using Dapper;
using ImsPosLibraryCore.Models;
using Newtonsoft.Json.Linq;
using System;
using System.Data.SqlClient;
using System.Threading.Tasks;

namespace ERPServer.DataAccess
{
    /// <summary>
    /// Scheme settings (table SCHEMESETTING, key SchemeSettingID): scheme groups (TYPE "G", saved by
    /// saveNewScheme) and the settings under them (TYPE "A", PARENT the group's SchemeSettingID);
    /// and the item trees (MENUITEM) that scheme discounts pick from. The reads are synchronous, as
    /// their callers take them.
    /// </summary>
    public class SchemeSettingDal
    {
        private const string SettingQuery = "SELECT [SchemeSettingID], [SchemeName], [PARENT], [TYPE], [DiscountRate], [MinQty], [STATUS] FROM [dbo].[SCHEMESETTING]";
        private const string TreeQuery = "SELECT [MCODE], [MENUCODE], [DESCA], [PARENT] FROM [dbo].[MENUITEM]";
        private readonly DbConnectionInfo _dbConnectionInfo;

        public SchemeSettingDal(DbConnectionInfo dbConnectionInfo)
        {
            _dbConnectionInfo = dbConnectionInfo;
        }

        private FunctionResponse List(ConnectingUser conUser, string sql, object param = null)
        {
            return _dbConnectionInfo.RunNow(conUser, con => new FunctionResponse { status = "ok", result = con.Query(sql, param) });
        }

        /// <summary>
        /// Saves { mode, data } with data's TYPE set to type.
        /// </summary>
        private Task<FunctionResponse> Save(ConnectingUser conUser, object param, string type, string form)
        {
            JObject body = param == null ? new JObject() : JObject.FromObject(param);
            if (body["data"] is JObject data)
                data["TYPE"] = type;
            return _dbConnectionInfo.SaveInDatabase(conUser, body, "[dbo].[SCHEMESETTING]", "SchemeSettingID", form);
        }

        public Task<FunctionResponse> saveSchemeSetting(ConnectingUser conUser, object param)
        {
            return Save(conUser, param, "A", "Scheme setting");
        }

        public Task<FunctionResponse> saveNewScheme(ConnectingUser conUser, object param)
        {
            return Save(conUser, param, "G", "Scheme");
        }

        public FunctionResponse getSchemeList(ConnectingUser conUser)
        {
            return List(conUser, SettingQuery + " WHERE [TYPE] = 'A' ORDER BY [SchemeName]");
        }

        public FunctionResponse getSchemeGroupList(ConnectingUser conUser)
        {
            return List(conUser, SettingQuery + " WHERE [TYPE] = 'G' ORDER BY [SchemeName]");
        }

        public FunctionResponse getSubSchemeList(ConnectingUser conUser, string parent)
        {
            return List(conUser, SettingQuery + " WHERE [PARENT] = @parent ORDER BY [SchemeName]", new { parent });
        }

        /// <summary>
        /// queryObj is { data: { SchemeSettingID } } or the bare { SchemeSettingID }.
        /// </summary>
        public FunctionResponse getScheme(ConnectingUser conUser, object queryObj)
        {
            return _dbConnectionInfo.RunNow(conUser, con =>
            {
                var setting = con.QueryFirstOrDefault(SettingQuery + " WHERE [SchemeSettingID] = @id", new { id = RequestBody.Value(queryObj, "SchemeSettingID") });
                if (setting == null)
                    return new FunctionResponse { status = "error", result = "Scheme setting not found" };
                return new FunctionResponse { status = "ok", result = setting };
            });
        }

        /// <summary>
        /// The product groups (TYPE "G").
        /// </summary>
        public FunctionResponse getTreeForSchemeDiscount_MGroup(ConnectingUser conUser)
        {
            return List(conUser, TreeQuery + " WHERE [TYPE] = 'G' ORDER BY [DESCA]");
        }

        /// <summary>
        /// Every group and item, which the caller nests under their PARENT.
        /// </summary>
        public FunctionResponse getTreeForSchemeDiscount_Parent(ConnectingUser conUser)
        {
            return List(conUser, TreeQuery + " ORDER BY [DESCA]");
        }
    }
}
