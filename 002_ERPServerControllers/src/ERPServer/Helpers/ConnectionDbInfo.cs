/*
 * Wraps connection-string setup and database writes for the server. Connection strings come from
 * the injected initial data layer, while persistence and SQL-text generation are forwarded to the
 * injected DbConnectionInfo. Every connection getter overwrites the one shared _ConnectionString
 * field, so the ConnectionString property reflects whichever getter ran last. The constructor
 * pushes the offline string into the library's static ConnectionDbInfo.ConnectionString. The write
 * helpers turn exceptions into error responses instead of throwing.
 */
using Microsoft.AspNetCore.Hosting;
using System;
using Microsoft.AspNetCore.Http;
using System.Data.SqlClient;
using ImsPosLibraryCore.Core;
using ImsPosLibraryCore.Models;
using ImsPosLibraryCore.DataAccessLayer;
using System.Threading.Tasks;
using Dapper;
using ERPServer.Models;
using Newtonsoft.Json;
using ERPServer.Options;
using System.Runtime.CompilerServices;
using ERPServer.DataAccess;

namespace ERPServer.Helpers
{
    public class ConnectionDbInfo : IConnectionDbInfo
    {
        public IHostingEnvironment env;
        public IHostingEnvironment GetEnv { get { return env; }  }
        public string Error;
        public AppState appState;
        private string _ConnectionString;
        private IInitialDal _initialDal;
        private DbConnectionInfo _dbConnectionInfo;
        public ConnectionDbInfo(IHostingEnvironment _env,AppState _appState, IInitialDal initialDal, DbConnectionInfo dbConnectionInfo)
        {
            env = _env;
            appState = _appState;
            _initialDal = initialDal;

            _dbConnectionInfo = dbConnectionInfo;
            // Needs _initialDal already assigned, so this must stay after it. As a side effect,
            // the instance field also holds the offline string until another getter runs.
            ImsPosLibraryCore.Core.ConnectionDbInfo.ConnectionString = GetConnectionStringOffline();
        }

        /// <summary>
        /// Builds a SQL Server connection string from the given credentials, takes server and
        /// database from the initial data layer, and stores the result as the current string.
        /// </summary>
        public string setConnectionString(string user, string password, string company = "")
        {
            SqlConnectionStringBuilder sqlConnStringBd = new SqlConnectionStringBuilder();
            sqlConnStringBd.UserID = user;
            sqlConnStringBd.Password = password;
            sqlConnStringBd.InitialCatalog = _initialDal.DATABASE;
            sqlConnStringBd.DataSource = _initialDal.SERVER;
            _ConnectionString = sqlConnStringBd.ConnectionString;
            return sqlConnStringBd.ConnectionString;
        }

        /// <summary>
        /// Replaces the current string with the initial connection and returns it through the
        /// property, so the returned value and the field match.
        /// </summary>
        public string GetConnectionString()
        {
            _ConnectionString = _initialDal.GetInitialConnection();
            return ConnectionString;
        }

        public string GetConnectionStringOffline()
        {
            _ConnectionString = _initialDal.getOfflineConnectionString();
            return ConnectionString;
        }

        public string GetConnectionString(HttpRequest Request)
        {
            _ConnectionString = _initialDal.GetInitialConnection();
            return ConnectionString;
        }

        /// <summary>
        /// Resolves the caller from the Authorization header through appState.checkUser. A null
        /// user is returned as is; otherwise the user gets the initial connection string attached.
        /// </summary>
        public ConnectingUser GetConnectingUser(HttpRequest Request)
        {
            try
            {
                Microsoft.Extensions.Primitives.StringValues authHeader;
                Request.Headers.TryGetValue("Authorization", out authHeader);
                var user = appState.checkUser(authHeader.ToString());
                if (user != null)
                {
                    _ConnectionString = _initialDal.GetInitialConnection();
                    user.userConnectionString = ConnectionString;
                }
                
                return user;

            }
            catch (Exception e)
            {
                // Rethrows as a plain Exception with a prefixed message; only the original message
                // is carried over.
                throw new Exception("Connecting User error:" + e.Message);
            }
        }
    
    /// <summary>
    /// Plain accessor over _ConnectionString; a value set here is replaced by the next getter call.
    /// </summary>
    public string ConnectionString
        {
            set
            {
                _ConnectionString = value;
            }
            get
            {
                return _ConnectionString;
            }
        }

        /// <summary>
        /// Forwards to DbConnectionInfo. Any exception becomes a FunctionResponse with status
        /// "error" and the exception message as result, so callers check status rather than catch.
        /// </summary>
        public async Task<FunctionResponse> SaveInDatabase(ConnectingUser conuser, dynamic bodyObj, string tableName, string PkField, string FormName)
        {
            try
            {
                var response = await _dbConnectionInfo.SaveInDatabase(conuser, bodyObj, tableName, PkField, FormName);
                return response;

            }
            catch (Exception ex)
            {
                return new FunctionResponse() { status = "error", result = ex.Message };
            }
        }

        /// <summary>
        /// Same exception-to-error-response conversion as SaveInDatabase.
        /// </summary>
        public async Task<FunctionResponse> InsertInDatabase(ConnectingUser conuser, object param, string tableName, string pkField, string FormName)
        {
            try
            {
                var response = await _dbConnectionInfo.InsertInDatabase(conuser, param, tableName, pkField, FormName);
                return response;

            }
            catch (Exception ex)
            {
                return new FunctionResponse() { status = "error", result = ex.Message };
            }
        }

        public async Task<FunctionResponse> UpdateInDatabase(ConnectingUser conuser, object param, string tableName, string PkField, string FormName)
        {
            try
            {
                var response = await _dbConnectionInfo.UpdateInDatabase(conuser, param, tableName, PkField, FormName);
                return response;

            }
            catch (Exception ex)
            {
                return new FunctionResponse() { status = "error", result = ex.Message };
            }
        }

        /// <summary>
        /// Pure pass-through to DbConnectionInfo; no connection state is touched.
        /// </summary>
        public string getInsertStrings(object param, string tableName)
        {
            var result = _dbConnectionInfo.getInsertStrings(param, tableName);
            return result;
        }

        public string getInsertStringsTyped(object param, string tableName)
        {
            var result = _dbConnectionInfo.getInsertStringsTyped(param, tableName);
            return result;
        }

        public string getUpdateStrings(object param, string IdField, string tableName)
        {
            var result = _dbConnectionInfo.getUpdateStrings(param, IdField, tableName);
            return result;
        }

        public string getUpdateStringsTyped(object param, string IdField, string tableName)
        {
            var result = _dbConnectionInfo.getUpdateStringsTyped(param, IdField, tableName);
            return result;
        }

        public string generateWhereClause(VoucherTypeClass qString)
        {
			string res = _dbConnectionInfo.generateWhereClause(qString);
            return res;
				
        }

        public string generateOrderByClause(dynamic qString)
        {
			string res = _dbConnectionInfo.generateOrderByClause(qString);
            return res;
        }

        /// <summary>
        /// Unlike the dynamic overload, there is no try/catch here, so failures surface through the
        /// returned task rather than as an error response.
        /// </summary>
        public Task<FunctionResponse> SaveInDatabase<T>(ConnectingUser conuser,FunctionRequest<T> bodyObj, string tableName, string PkField, string FormName)
        {
            return _dbConnectionInfo.SaveInDatabase<T>(conuser, bodyObj, tableName, PkField, FormName);
        }
	}
}
