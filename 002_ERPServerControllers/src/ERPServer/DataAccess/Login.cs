/*
 * Signs users in and serves account and setup tasks over SqlConnections it opens itself.
 * getLoginInfo checks the name and password against USERPROFILES. Like getReLoginInfo, it then
 * hands its connection to BuildProfile, which gathers company, fiscal year, division name and menu
 * rights into a UserProfile. Connection strings come from IInitialDal, chosen by the isOffline
 * flag, or from the signed-in ConnectingUser; GetConnectionStringFromDb builds one from the master
 * database. The rest changes or deletes users, reads token credentials, makes print captions and
 * runs SQL script folders from wwwroot.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Dapper;
using Microsoft.AspNetCore.Hosting;
using ERPServer.Models.Dto;
using ERPServer.Options;
using ImsPosLibraryCore.Core;
using ImsPosLibraryCore.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ERPServer.DataAccess
{
    /// <summary>
    /// Sign-in: checks a user against USERPROFILES of the company database and builds the
    /// profile (company, fiscal year, division, rights) and the settings the client gets.
    /// </summary>
    public class Login
    {
        private readonly IInitialDal _initialDal;
        /// <summary>
        /// Supplies the content root that RunScripts reads script folders from.
        /// </summary>
        private readonly IWebHostEnvironment _env;

        public Login(IInitialDal initialDal, IWebHostEnvironment env)
        {
            _initialDal = initialDal;
            _env = env;
        }

        /// <summary>
        /// The token of a session opened on another system (api/getUserCredentialsFromToken).
        /// </summary>
        public class TOKEN
        {
            /// <summary>
            /// Only token is read, by getUserCredentialsFromToken.
            /// </summary>
            public string token { get; set; }
            public string port { get; set; }
        }

        /// <summary>
        /// Only 1 selects the offline database; 0 and any other value use the domain one.
        /// </summary>
        private string ConnectionFor(int isOffline)
        {
            return isOffline == 1 ? _initialDal.getOfflineConnectionString() : _initialDal.getDomainConnectionString();
        }

        public async Task<FunctionResponse> getLoginInfo(ApplicationUser user)
        {
            try
            {
                // The connection is disposed when the using block ends, after BuildProfile has run
                // its queries on it.
                using (var con = new SqlConnection(ConnectionFor(user.isOffline)))
                {
                    // The row is found by name alone; the password is compared in code below.
                    var row = await con.QueryFirstOrDefaultAsync<Userprofile>("SELECT USERNAME, PASSWORD, ROLE, DIVISION, WAREHOUSE, SALESHIERARCHYNAME FROM USERPROFILES WHERE USERNAME = @username", new { user.username });
                    // An unknown user and a wrong password give the same message. The string
                    // comparison is case-sensitive.
                    if (row == null || row.password != user.password)
                        return new FunctionResponse { status = "error", result = "Invalid username or password" };
                    return new FunctionResponse { status = "ok", result = await BuildProfile(con, row, user.isOffline) };
                }
            }
            catch (Exception ex)
            {
                // Any failure, including a connection that cannot open, comes back as an error
                // answer rather than an exception.
                return new FunctionResponse { status = "error", result = ex.Message };
            }
        }

        /// <summary>
        /// A new profile for the signed-in user, without the password: the session already proves
        /// who the user is, so only that user may be asked for.
        /// </summary>
        public async Task<FunctionResponse> getReLoginInfo(ConnectingUser conUser, ApplicationUser user)
        {
            try
            {
                // The user name sent must match the session's, compared without letter case,
                // before any query runs.
                if (!string.Equals(conUser.user, user.username, StringComparison.OrdinalIgnoreCase))
                    return new FunctionResponse { status = "error", result = "The user is not the one signed in" };
                // The session's own connection string is used, so the profile comes from the
                // database the session signed in to.
                using (var con = new SqlConnection(conUser.userConnectionString))
                {
                    // The password column is not read.
                    var row = await con.QueryFirstOrDefaultAsync<Userprofile>("SELECT USERNAME, ROLE, DIVISION, WAREHOUSE, SALESHIERARCHYNAME FROM USERPROFILES WHERE USERNAME = @username", new { user.username });
                    if (row == null)
                        return new FunctionResponse { status = "error", result = "User not found" };
                    // The offline flag comes from the session's profile, and is 0 when there is no
                    // profile.
                    return new FunctionResponse { status = "ok", result = await BuildProfile(con, row, conUser.userProfile?.isOffline ?? 0) };
                }
            }
            catch (Exception ex)
            {
                return new FunctionResponse { status = "error", result = ex.Message };
            }
        }

        private static async Task<UserProfile> BuildProfile(SqlConnection con, Userprofile user, int isOffline)
        {
            // QueryFirstAsync throws when COMPANY has no rows; both callers catch that and return
            // it as an error answer.
            var company = await con.QueryFirstAsync<CompanyInfo>("SELECT TOP 1 COMPANYID, NAME, ORG_TYPE, INITIAL, PhiscalID, ADDRESS, TELA FROM COMPANY");
            // The user's own division, when set, replaces the company INITIAL. That value then
            // drives userDivision and the DIVISION lookup below.
            company.INITIAL = user.division ?? company.INITIAL;
            var year = await con.QueryFirstOrDefaultAsync<phiscalYearInfo>("SELECT PhiscalID, BeginDate, EndDate FROM PhiscalYear WHERE PhiscalID = @PhiscalID", new { company.PhiscalID });
            // With no PhiscalYear row, the dates stay at their default and PhiscalYearInfo below
            // holds only the company's PhiscalID.
            company.FBDATE = year?.BeginDate ?? default;
            company.FEDATE = year?.EndDate ?? default;
            // divisionName is null when DIVISION has no row for the INITIAL. Menu rights are read
            // for the user's role.
            return new UserProfile
            {
                username = user.username,
                isOffline = isOffline,
                userWarehouse = user.warehouse,
                userDivision = company.INITIAL,
                divisionName = await con.ExecuteScalarAsync<string>("SELECT NAME FROM DIVISION WHERE INITIAL = @INITIAL", new { company.INITIAL }),
                SalesHierarchyName = user.SalesHierarchyName,
                CompanyInfo = company,
                PhiscalYearInfo = year ?? new phiscalYearInfo { PhiscalID = company.PhiscalID },
                menuRights = (await con.QueryAsync<MenuRight>("SELECT MENUCODE menuCode, [RIGHT] [right], VALUE value FROM USERRIGHTS WHERE ROLE = @role", new { user.role })).ToList()
            };
        }

        public SystemSettings getSettingForClientNew(int isOffline)
        {
            using (var con = new SqlConnection(ConnectionFor(isOffline)))
            {
                // Null when SETTING is empty.
                return con.QueryFirstOrDefault<SystemSettings>("SELECT TOP 1 * FROM SETTING");
            }
        }

        /// <summary>
        /// The ports (client applications) that roles are set up for.
        /// </summary>
        public List<string> getPorts(int isOffline)
        {
            using (var con = new SqlConnection(ConnectionFor(isOffline)))
            {
                // Each port is listed once, and roles without one are left out.
                return con.Query<string>("SELECT DISTINCT PORT FROM ROLES WHERE PORT IS NOT NULL").ToList();
            }
        }

        /// <summary>
        /// Sets the password of a user (username, newPassword; the signed-in user where no
        /// username is given).
        /// </summary>
        public async Task<FunctionResponse> changePassword(ConnectingUser conUser, object userData)
        {
            var data = JObject.FromObject(userData);
            // A missing or null username falls back to the signed-in user; no old password is
            // asked for.
            string username = (string)data["username"] ?? conUser.user;
            string newPassword = (string)data["newPassword"];
            if (string.IsNullOrEmpty(newPassword))
                return new FunctionResponse { status = "error", result = "New password is empty" };
            // The update runs on the session's database.
            using (var con = new SqlConnection(conUser.userConnectionString))
            {
                // Zero rows changed means no such user.
                int rows = await con.ExecuteAsync("UPDATE USERPROFILES SET PASSWORD = @newPassword WHERE USERNAME = @username", new { newPassword, username });
                return rows == 0
                    ? new FunctionResponse { status = "error", result = "User not found" }
                    : new FunctionResponse { status = "ok", result = "Password changed" };
            }
        }

        public async Task<FunctionResponse> changeOldPassword(ConnectingUser conUser, ChangePasswordDto data)
        {
            if (string.IsNullOrEmpty(data.newPassword))
                return new FunctionResponse { status = "error", result = "New password is empty" };
            using (var con = new SqlConnection(conUser.userConnectionString))
            {
                // The old password is part of the WHERE clause. A wrong one therefore changes
                // nothing and reports a mismatch, and so does an unknown user.
                int rows = await con.ExecuteAsync("UPDATE USERPROFILES SET PASSWORD = @newPassword WHERE USERNAME = @username AND PASSWORD = @password",
                    new { newPassword = data.newPassword, username = data.username ?? conUser.user, password = data.password });
                return rows == 0
                    ? new FunctionResponse { status = "error", result = "Old password does not match" }
                    : new FunctionResponse { status = "ok", result = "Password changed" };
            }
        }

        public async Task<FunctionResponse> deleteUser(ConnectingUser conUser, ApplicationUser data)
        {
            using (var con = new SqlConnection(conUser.userConnectionString))
            {
                int rows = await con.ExecuteAsync("DELETE FROM USERPROFILES WHERE USERNAME = @username", new { data.username });
                return rows == 0
                    ? new FunctionResponse { status = "error", result = "User not found" }
                    : new FunctionResponse { status = "ok", result = "User deleted" };
            }
        }

        /// <summary>
        /// The user name, password and fiscal year of the session that a token opened, from
        /// USERLOGINTOKENLIST.
        /// </summary>
        public async Task<FunctionResponse> getUserCredentialsFromToken(TOKEN tokenObj)
        {
            using (var con = new SqlConnection(_initialDal.getDomainConnectionString()))
            {
                // With no matching Token, ExecuteScalar gives null.
                string user = await con.ExecuteScalarAsync<string>("SELECT [User] FROM USERLOGINTOKENLIST WHERE Token = @token", new { tokenObj.token });
                if (user == null)
                    return new FunctionResponse { status = "error", result = "Token not found" };
                // The [User] column holds JSON, read into TokenInfo. A missing FiscalYear is sent
                // as an empty string.
                var info = JsonConvert.DeserializeObject<TokenInfo>(user);
                return new FunctionResponse { status = "ok", result = info.user, result2 = info.password, result3 = info.FiscalYear ?? "" };
            }
        }

        /// <summary>
        /// The year-end stock of FiscalYearEndDAL as an answer: "ok" with the rows, or "error"
        /// with the message.
        /// </summary>
        public FunctionResponse CalculateFromLastYear(ConnectingUser conUser, int isCarriedOn, string division)
        {
            try
            {
                // Exceptions from the year-end calculation become an error answer with the
                // message.
                return new FunctionResponse { status = "ok", result = new FiscalYearEndDAL().CalculateFromLastYear(conUser, isCarriedOn, division) };
            }
            catch (Exception ex)
            {
                return new FunctionResponse { status = "error", result = ex.Message };
            }
        }

        public async Task<FunctionResponse> getSingleItemPrice(string mcode)
        {
            // Read from the domain database, not the user's.
            using (var con = new SqlConnection(_initialDal.getDomainConnectionString()))
            {
                var item = await con.QueryFirstOrDefaultAsync("SELECT MCODE, DESCA, RATE_A, MRP FROM MENUITEM WHERE MCODE = @mcode", new { mcode });
                return item == null
                    ? new FunctionResponse { status = "error", result = "Item not found" }
                    : new FunctionResponse { status = "ok", result = item };
            }
        }

        public string getMasterConn()
        {
            return _initialDal.getMasterDbConnectionString();
        }

        /// <summary>
        /// The connection string of a company's database from COMPANY_DATABASE_INFO of the master
        /// database.
        /// </summary>
        public string GetConnectionStringFromDb(string masterConn, string domain)
        {
            using (var con = new SqlConnection(masterConn))
            {
                // An empty domain is looked up as the COMPANYID "localhost".
                var row = con.QueryFirstOrDefault("SELECT TOP (1) * FROM COMPANY_DATABASE_INFO WHERE COMPANYID = @domain", new { domain = string.IsNullOrEmpty(domain) ? "localhost" : domain });
                // An unknown company throws instead of returning an answer, so the caller has to
                // catch it.
                if (row == null)
                    throw new Exception("Company not found: " + domain);
                // DBPASSWORD is passed through FromHexString and then _initialDal.Encrypt before
                // it goes into the connection string.
                var sb = new SqlConnectionStringBuilder
                {
                    DataSource = row.SERVERNAME,
                    InitialCatalog = row.DATABASENAME,
                    UserID = row.DBUSER,
                    Password = _initialDal.Encrypt(((string)row.DBPASSWORD).FromHexString(), "ENCRYPTION_KEY_PLACEHOLDER"),
                    Encrypt = false
                };
                return sb.ConnectionString;
            }
        }

        /// <summary>
        /// "Original" for a bill not printed yet, else which copy the next print is.
        /// </summary>
        public async Task<string> GetReprintCaptionTest(string VCHRNO, string PhiscalID, string DIVISION, string conn)
        {
            using (var con = new SqlConnection(conn))
            {
                // ISNULL turns an unset PRINTCOUNT into 0, and a null result means no voucher
                // matched all three keys.
                int? printed = await con.ExecuteScalarAsync<int?>("SELECT ISNULL(PRINTCOUNT,0) FROM TRNMAIN WHERE VCHRNO = @VCHRNO AND PhiscalID = @PhiscalID AND DIVISION = @DIVISION", new { VCHRNO, PhiscalID, DIVISION });
                if (printed == null)
                    throw new Exception("Voucher not found: " + VCHRNO);
                // A count of 0 gives "Original"; a count of 2 gives "Copy of Original (2)".
                return printed == 0 ? "Original" : $"Copy of Original ({printed})";
            }
        }

        /// <summary>
        /// The bill as printable text: heading, caption, the voucher's party, its item lines and
        /// total.
        /// </summary>
        public Task<string> getDynamicBillStringTest(string conn, VoucherTypeEnum voucherType, string VCHRNO, string DIVISION, string PhiscalID, bool isReprint, string caption)
        {
            // Builds the text through PrintDataAccess.BillText from the same keys and caption.
            return PrintDataAccess.BillText(conn, voucherType, VCHRNO, DIVISION, PhiscalID, caption);
        }

        public Task<FunctionResponse> updateDatabaseNewQuery(string conString)
        {
            return RunScripts(conString, "Query");
        }

        public Task<FunctionResponse> updateDatabaseNewSP(string conString)
        {
            return RunScripts(conString, "SP");
        }

        /// <summary>
        /// Runs the .sql files of a wwwroot folder, in name order, into the user's database.
        /// </summary>
        private async Task<FunctionResponse> RunScripts(string conString, string folder)
        {
            // Scripts sit under ContentRootPath/wwwroot/Query or /SP, chosen by the two public
            // callers.
            string path = Path.Combine(_env.ContentRootPath, "wwwroot", folder);
            // A missing folder gives no files and still an ok answer. Files run sorted by full
            // path, so their names set the order.
            var files = Directory.Exists(path) ? Directory.GetFiles(path, "*.sql").OrderBy(f => f).ToList() : new List<string>();
            using (var con = new SqlConnection(conString))
            {
                foreach (var file in files)
                    await con.ExecuteAsync(File.ReadAllText(file));
            }
            // The answer lists the names of the files run, without paths.
            return new FunctionResponse { status = "ok", result = files.Select(Path.GetFileName).ToList() };
        }
    }
}
