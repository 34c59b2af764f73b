/*
 * Manages users, roles and rights in the company database opened from the signed-in user's
 * connection string. Rights are found in two steps: the user's ROLE is read from USERPROFILES,
 * then that role's rows in USERRIGHTS, optionally for one port. The methods are synchronous and
 * run through a private Run that opens the connection and turns any exception into an error
 * response. saveUser instead blocks on the shared asynchronous save.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using Dapper;
using ImsPosLibraryCore.Models;
using Newtonsoft.Json.Linq;

namespace ERPServer.DataAccess
{
    /// <summary>
    /// Users, roles and their rights in USERPROFILES, ROLES and USERRIGHTS of the company
    /// database. A user has the rights of the role, per port (client application).
    /// </summary>
    public class UserManagerDal
    {
        /// <summary>
        /// The aliases give the lowercase names that Userprofile and the callers read, while
        /// SalesHierarchyName keeps its mixed case.
        /// </summary>
        private const string UserColumns = "USERNAME username, ROLE role, DIVISION division, WAREHOUSE warehouse, SALESHIERARCHYNAME SalesHierarchyName";
        /// <summary>
        /// RIGHT is a reserved word in T-SQL, so the column and its alias are bracketed.
        /// </summary>
        private const string RightColumns = "PORT port, MENUCODE menuCode, [RIGHT] [right], VALUE value";
        private readonly DbConnectionInfo _dbConnectionInfo;

        public UserManagerDal(DbConnectionInfo dbConnectionInfo)
        {
            _dbConnectionInfo = dbConnectionInfo;
        }

        /// <summary>
        /// The rights a signed-in user gets: those granted (value 1).
        /// </summary>
        public List<MenuRight> FilterMenuRights(List<MenuRight> menuRights, SystemSettings systemSetting, int isOffline, string username)
        {
            // Only rights with value 1 are kept, so a list with values 1, 0 and 1 yields two
            // rights; a null list yields an empty one.
            return menuRights?.Where(r => r.value == 1).ToList() ?? new List<MenuRight>();
        }

        /// <summary>
        /// Adds (mode "add") or edits a user; an edit without a password keeps the old one.
        /// </summary>
        public FunctionResponse saveUser(ConnectingUser conUser, FunctionRequest<Userprofile> obj)
        {
            // GetAwaiter().GetResult() blocks until the save finishes and rethrows its exception
            // as it is, not wrapped in an AggregateException.
            return _dbConnectionInfo.SaveInDatabase(conUser, obj, "USERPROFILES", "username", "User").GetAwaiter().GetResult();
        }

        public FunctionResponse getUserProfile(ConnectingUser conUser, string username)
        {
            return Run(conUser, con =>
            {
                var user = con.QueryFirstOrDefault<Userprofile>($"SELECT {UserColumns} FROM USERPROFILES WHERE USERNAME = @username", new { username });
                return user == null ? Error("User not found") : Ok(user);
            });
        }

        public FunctionResponse getUserList(ConnectingUser conUser)
        {
            return Run(conUser, con => Ok(con.Query<Userprofile>($"SELECT {UserColumns} FROM USERPROFILES ORDER BY USERNAME").ToList()));
        }

        /// <summary>
        /// The rights of a user's role (the signed-in user's where no name is given).
        /// </summary>
        public FunctionResponse getUserRightList(ConnectingUser conUser, string username)
        {
            // A null or empty username falls back to the signed-in user, and the null port brings
            // the rights of every port.
            return Run(conUser, con => Ok(RightsOfUser(con, string.IsNullOrEmpty(username) ? conUser.user : username, null)));
        }

        public FunctionResponse getPosRights(ConnectingUser conUser)
        {
            return Run(conUser, con => Ok(RightsOfUser(con, conUser.user, "pos")));
        }

        /// <summary>
        /// The user with the role and the role's rights.
        /// </summary>
        public FunctionResponse getUserProfileRole(ConnectingUser conUser, string username)
        {
            return Run(conUser, con =>
            {
                var user = con.QueryFirstOrDefault<Userprofile>($"SELECT {UserColumns} FROM USERPROFILES WHERE USERNAME = @username", new { username });
                return user == null ? Error("User not found") : Ok(new { user, rights = RightsOfRole(con, user.role, null) });
            });
        }

        /// <summary>
        /// The rights of a user's role, grouped by port.
        /// </summary>
        public FunctionResponse getUserRightListRole(ConnectingUser conUser, string username)
        {
            // GroupBy keeps groups in the order their first row appears, and RightsOfRole sorts by
            // PORT. So rows (pos, A), (pos, B), (web, C) become [{ port: pos, rights: [A, B] }, {
            // port: web, rights: [C] }].
            return Run(conUser, con => Ok(RightsOfUser(con, string.IsNullOrEmpty(username) ? conUser.user : username, null)
                .GroupBy(r => (string)r.port).Select(g => new { port = g.Key, rights = g.ToList() }).ToList()));
        }

        /// <summary>
        /// Saves a role of a port { roleName, port, rights: [{ menuCode, right, value }] },
        /// replacing the rights it had.
        /// </summary>
        public FunctionResponse saveRole(ConnectingUser conUser, dynamic obj)
        {
            JObject role = JObject.FromObject(obj);
            string roleName = (string)role["roleName"];
            string port = (string)role["port"];
            return Run(conUser, con =>
            {
                // The deletes and inserts share one transaction: if any statement throws, the
                // transaction is disposed without Commit and rolled back, so the role keeps its
                // old rights.
                using (var tran = con.BeginTransaction())
                {
                    // Deleting first makes a second save replace the role and its rights rather
                    // than add duplicate rows.
                    con.Execute("DELETE FROM ROLES WHERE ROLENAME = @roleName AND PORT = @port", new { roleName, port }, tran);
                    con.Execute("DELETE FROM USERRIGHTS WHERE ROLE = @roleName AND PORT = @port", new { roleName, port }, tran);
                    con.Execute("INSERT INTO ROLES (ROLENAME, PORT) VALUES (@roleName, @port)", new { roleName, port }, tran);
                    // A missing rights array saves the role with no rights. A right without value
                    // is stored as 0, so { menuCode: "M1", right: "view" } is saved as not
                    // granted.
                    foreach (var right in (role["rights"] as JArray) ?? new JArray())
                        con.Execute("INSERT INTO USERRIGHTS (ROLE, PORT, MENUCODE, [RIGHT], VALUE) VALUES (@roleName, @port, @menuCode, @right, @value)",
                            new { roleName, port, menuCode = (string)right["menuCode"], right = (string)right["right"], value = (int?)right["value"] ?? 0 }, tran);
                    tran.Commit();
                }
                return Ok("Role saved");
            });
        }

        public FunctionResponse getRole(ConnectingUser conUser, string roleName, string port)
        {
            return Run(conUser, con =>
            {
                bool exists = con.ExecuteScalar<int>("SELECT COUNT(*) FROM ROLES WHERE ROLENAME = @roleName AND PORT = @port", new { roleName, port }) > 0;
                return exists ? Ok(new { roleName, port, rights = RightsOfRole(con, roleName, port) }) : Error("Role not found");
            });
        }

        public FunctionResponse getRoleList(ConnectingUser conUser)
        {
            return Run(conUser, con => Ok(con.Query("SELECT ROLENAME roleName, PORT port FROM ROLES ORDER BY ROLENAME").ToList()));
        }

        private static List<dynamic> RightsOfUser(SqlConnection con, string username, string port)
        {
            // A user with no profile row yields a null ROLE, and ROLE = NULL matches no USERRIGHTS
            // row, so the result is an empty list rather than an error.
            return RightsOfRole(con, con.ExecuteScalar<string>("SELECT ROLE FROM USERPROFILES WHERE USERNAME = @username", new { username }), port);
        }

        private static List<dynamic> RightsOfRole(SqlConnection con, string role, string port)
        {
            // A null port returns every port; the PORT, MENUCODE order is what
            // getUserRightListRole groups on.
            return con.Query($"SELECT {RightColumns} FROM USERRIGHTS WHERE ROLE = @role AND (@port IS NULL OR PORT = @port) ORDER BY PORT, MENUCODE", new { role, port }).ToList();
        }

        private static FunctionResponse Run(ConnectingUser conUser, Func<SqlConnection, FunctionResponse> work)
        {
            try
            {
                using (var con = new SqlConnection(conUser.userConnectionString))
                {
                    // The connection is opened before the work because BeginTransaction in
                    // saveRole needs an open connection.
                    con.Open();
                    return work(con);
                }
            }
            catch (Exception ex)
            {
                return Error(ex.Message);
            }
        }

        /// <summary>
        /// Both helpers set status and result only: error text goes in result, not in message, and
        /// success is left unset.
        /// </summary>
        private static FunctionResponse Ok(object result) => new FunctionResponse { status = "ok", result = result };

        private static FunctionResponse Error(string message) => new FunctionResponse { status = "error", result = message };
    }
}
