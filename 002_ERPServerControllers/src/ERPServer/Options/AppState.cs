using Dapper;
using ERPServer.DataAccess;
using ERPServer.Helpers;
using ImsPosLibraryCore.Models;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Options;
using Microsoft.IdentityModel.Tokens;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Threading.Tasks;
using ImsPosLibraryCore.DataAccessLayer;

namespace ERPServer.Options
{

    /// <summary>
    /// Sessions live in the tokenvalidation and USERLOGINTOKENLIST tables. TokenUserList is only an
    /// in-process cache: checkUser reads the database on every call and adds to the list, but never
    /// reads it back.
    /// </summary>
    public class AppState
    {
        public string data;
        public IDictionary<string, TokenInfo> users;
        public List<TokenUser> TokenUserList;

        private IInitialDal _initialDal { get; }

        private readonly IOptions<JwtIssuerOptions> _options;
        public AppState(IOptions<JwtIssuerOptions> options, IInitialDal initialDal)
        {
            users = new Dictionary<string, TokenInfo>();
            TokenUserList = new List<TokenUser>();
            _options = options;
            _initialDal = initialDal;
        }
        public void setUser(string token, string user, string password, int validfor, DateTime issueAt, UserProfile _userProfile, SystemSettings settings, string FiscalYear, string Division)
        {
            DateTime _expiry = _options.Value.Expiration;
            TimeSpan _validFor = _options.Value.ValidFor;
            // IssuedAt reads DateTime.UtcNow on each access, so this is the time of this call.
            // With the default ValidFor of 24 hours, a login at 08:00 UTC gives an Expiration of
            // 08:00 UTC the next day.
            DateTime _issueAt = _options.Value.IssuedAt;

            var ConnectionDomain = _initialDal.GetCurrentCompanyIdFromDomain();

            // An offline profile (isOffline == 1) stores its token in the offline database.
            // checkUser picks its database from the ENABLEOFFLINESALE setting instead, so the two
            // must agree for the token to be found.
            string conString = "";
            if (_userProfile.isOffline == 1)
            {
                conString = _initialDal.getOfflineConnectionString();
            }
            else
            {
                conString = _initialDal.getDomainConnectionString();
            }

            var _TU = new TokenUser()
            {
                Token = token,
                Domain = ConnectionDomain,
                User = new TokenInfo()
                {
                    user = user,
                    password = password,
                    issueAt = _issueAt,
                    validFor = _validFor,
                    userProfile = _userProfile,
                    DomainConnectionString = conString,
                    settings = settings,
                    FiscalYear = FiscalYear,
                    Division = Division
                }
            };

            using (IDbConnection dbconnection = new SqlConnection(conString))
            {
                dbconnection.Open();
                string query = "INSERT INTO tokenvalidation ([user], domain, token) VALUES (@user, @domain, @token)";
                // [user] holds the TokenInfo serialized as JSON. checkUser and saveUserProfile
                // deserialize it, so its field names must stay compatible with TokenInfo.
                dbconnection.Execute(query, new { token = token, domain = ConnectionDomain, user = JsonConvert.SerializeObject(new TokenInfo() { user = user, password = password, issueAt = _issueAt, validFor = _validFor, userProfile = _userProfile, DomainConnectionString = conString, settings = settings, FiscalYear = FiscalYear, Division = Division }) });
            }

            try
            {
                // This second copy is what checkUser falls back to. Any failure writing it is
                // swallowed, so the login still succeeds with only the tokenvalidation row.
                insertTokenInDatabase(_TU, conString);
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Database choice: the master database when ENABLEOFFLINESALE is nonzero, otherwise the
        /// domain database. The token is matched on domain too, except when the domain is empty or
        /// "localhost", where the token alone is used.
        /// </summary>
        public ConnectingUser checkUser(string token)
        {

            // This prunes only the in-memory list; expired database rows are still accepted by the
            // queries below.
            DeleteExpiredUsers();
            var domain = _initialDal.GetCurrentCompanyIdFromDomain();
            var _TI = new TokenInfo();

            var _conString = _initialDal.getMasterDbConnectionString();
            int IsOfflineEnable = 0;
            using (var con = new SqlConnection(_conString))
            {
                IsOfflineEnable = con.ExecuteScalar<int>("SELECT ISNULL(ENABLEOFFLINESALE,0) FROM SETTING");
            }
            if (IsOfflineEnable == 0)
            {
                _conString = _initialDal.getDomainConnectionString();
            }
            // Using Dapper database access
            if (!string.IsNullOrEmpty(domain) && domain != "localhost")
            {
                using (IDbConnection dbconnection = new SqlConnection(_conString))
                {
                    // data is a shared field, overwritten by every call.
                    data = dbconnection.ExecuteScalar<string>("SELECT [user] FROM tokenvalidation WHERE token=@token and domain=@domain", new { token = token, domain = domain });
                }
            }
            else
            {
                using (IDbConnection dbconnection = new SqlConnection(_conString))
                {
                    data = dbconnection.ExecuteScalar<string>("SELECT [user] FROM tokenvalidation WHERE token=@token", new { token = token });
                }

            }



            if (data != null)
            {
                _TI = JsonConvert.DeserializeObject<ERPServer.Options.TokenInfo>(data);

                var _RetUser = new ImsPosLibraryCore.Models.ConnectingUser
                {
                    user = _TI.user,
                    password = _TI.password,
                    userProfile = _TI.userProfile,
                    userConnectionString = _TI.DomainConnectionString,
                    systemsettings = _TI.settings,
                };
                var _Tuser = new TokenUser() { Token = token, Domain = domain, User = _TI };
                // Adding only when no entry has the same token and domain keeps repeated requests
                // from duplicating cache entries.
                var _TuserInList = TokenUserList.Find(x => x.Token == token && x.Domain == domain);
                if (_TuserInList == null)
                {
                    TokenUserList.Add(_Tuser);
                }
                return _RetUser;
            }
            else
            {
                //Login from another system
                using (SqlConnection conn = new SqlConnection(_conString))
                {
                    string userdata = conn.ExecuteScalar<string>("SELECT [User] FROM USERLOGINTOKENLIST WHERE Domain=@Domain and Token=@Token", new { Domain = domain, Token = token });
                    // When neither table holds the token, userdata is null and
                    // JsonConvert.DeserializeObject throws ArgumentNullException.
                    // GetConnectingUser rethrows it with its "Connecting User error:" prefix.
                    _TI = JsonConvert.DeserializeObject<ERPServer.Options.TokenInfo>(userdata);

                    var _RetUser = new ImsPosLibraryCore.Models.ConnectingUser
                    {
                        user = _TI.user,
                        password = _TI.password,
                        userProfile = _TI.userProfile,
                        userConnectionString = _TI.DomainConnectionString,
                        systemsettings = _TI.settings
                    };

                    var _Tuser = new TokenUser() { Token = token, Domain = domain, User = _TI };
                    var _TuserInList = TokenUserList.Find(x => x.Token == token && x.Domain == domain);
                    if (_TuserInList == null)
                    {
                        TokenUserList.Add(_Tuser);
                    }
                    return _RetUser;
                }
            }
        }

        /// <summary>
        /// Keeps the request's user profile (the fiscal year or division chosen) in the session's
        /// tokenvalidation row, from which checkUser builds the user of each request.
        /// </summary>
        public void saveUserProfile(Microsoft.AspNetCore.Http.HttpRequest Request, ConnectingUser cu)
        {
            string token = Request.Headers["Authorization"].ToString();
            using (IDbConnection dbconnection = new SqlConnection(cu.userConnectionString))
            {
                string userdata = dbconnection.ExecuteScalar<string>("SELECT [user] FROM tokenvalidation WHERE token=@token", new { token });
                // A token with no row is left as is; nothing is inserted.
                if (userdata == null)
                    return;
                var _TI = JsonConvert.DeserializeObject<TokenInfo>(userdata);
                _TI.userProfile = cu.userProfile;
                // With no CompanyInfo, FiscalYear is stored as null.
                _TI.FiscalYear = cu.userProfile.CompanyInfo?.PhiscalID;
                _TI.Division = cu.userProfile.userDivision;
                dbconnection.Execute("UPDATE tokenvalidation SET [user] = @user WHERE token=@token", new { token, user = JsonConvert.SerializeObject(_TI) });
            }
        }

        public ConnectingUser GetConnectingUser(Microsoft.AspNetCore.Http.HttpRequest Request)
        {
            try
            {
                var _Domain = _initialDal.GetCurrentCompanyIdFromDomain();
                var referer = Request.Headers["Referer"].ToString();
                Microsoft.Extensions.Primitives.StringValues token;
                Request.Headers.TryGetValue("Authorization", out token);
                ConnectingUser cu = this.checkUser(token.ToString());
                if (cu == null)
                {
                    throw new Exception("User login timeout or login user not found");
                }
                // These strings are not part of the stored session JSON, so each request gets the
                // current configured values.
                cu.MasterDBConnectionString = _initialDal.getMasterDbConnectionString();
                cu.CentralConnectionString = _initialDal.getCentralConnectionString();

                return cu;
            }
            catch (Exception ex)
            {
                // Only the message survives; the original exception type and stack are replaced.
                throw new Exception("Connecting User error:" + ex.Message);
            }
        }

        /// <summary>
        /// The request is not read. The returned user carries only the master connection string,
        /// for callers that have no token.
        /// </summary>
        public ConnectingUser InitialConnectionForHangFire(Microsoft.AspNetCore.Http.HttpRequest Request)
        {
            try
            {
                var _ConUser = new ConnectingUser();
                _ConUser.MasterDBConnectionString = _initialDal.getMasterDbConnectionString();
                return _ConUser;
            }
            catch (Exception ex)
            {
                throw new Exception("Connecting User error:" + ex.Message);
            }
        }

        private void insertTokenInDatabase(TokenUser TU, string conString)
        {
            using (SqlConnection con = new SqlConnection(conString))
            {
                // CompanyInfo is dereferenced here, so a profile without it throws, and setUser's
                // catch absorbs that.
                con.Execute("INSERT INTO USERLOGINTOKENLIST(Domain,Token,Username,[User],CompanyId,Stamp)values(@Domain,@Token,@Username,@User,@CompanyId,getdate())", new { Domain = TU.Domain, Token = TU.Token, Username = TU.User.user, User = Newtonsoft.Json.JsonConvert.SerializeObject(TU.User), CompanyId = TU.User.userProfile.CompanyInfo.COMPANYID });
            }
        }
        /// <summary>
        /// Returns true when a cached session was found (after logging the logout). Otherwise it
        /// returns whether any database row was deleted from either table.
        /// </summary>
        public bool removeUser(string token)
        {
            TokenUser _Tuser = null;
            string con_con = string.Empty;

            int res = 0;
            var _conString = _initialDal.getMasterDbConnectionString();
            var domain = _initialDal.GetCurrentCompanyIdFromDomain();
            int IsOfflineEnable = 0;
            using (var con = new SqlConnection(_conString))
            {
                IsOfflineEnable = con.ExecuteScalar<int>("SELECT ISNULL(ENABLEOFFLINESALE,0) FROM SETTING");
            }
            if (IsOfflineEnable == 0)
            {
                _conString = _initialDal.getDomainConnectionString();
            }
            // Using Dapper database access
            if (!string.IsNullOrEmpty(domain) && domain != "localhost")
            {
                _Tuser = TokenUserList.Find(x => x.Token == token && x.Domain == domain);
                using (IDbConnection dbconnection = new SqlConnection(_conString))
                {
                    // The domain filter follows the same rule as checkUser, so a token readable
                    // there is also deleted here.
                    res = dbconnection.Execute("DELETE FROM tokenvalidation WHERE token=@token and domain=@domain", new { token = token, domain = domain });
                }
            }
            else
            {
                _Tuser = TokenUserList.Find(x => x.Token == token);
                using (IDbConnection dbconnection = new SqlConnection(_conString))
                {
                    res = dbconnection.Execute("DELETE FROM tokenvalidation WHERE token=@token", new { token = token });
                }
            }
            // checkUser falls back to USERLOGINTOKENLIST, so the token goes from there too.
            using (IDbConnection dbconnection = new SqlConnection(_conString))
            {
                res += dbconnection.Execute("DELETE FROM USERLOGINTOKENLIST WHERE Domain=@domain and Token=@token", new { domain = domain, token = token });
            }

            if (_Tuser != null)
            {

                // Log target: a distributor logs under its COMPANYID; central logs under
                // SalesHierarchyName when set; everything else logs under "Central". ORG_TYPE is
                // compared case-insensitively.
                con_con = _Tuser.User.userProfile.CompanyInfo.ORG_TYPE.ToLower() == "distributor" ? _Tuser.User.userProfile.CompanyInfo.COMPANYID : _Tuser.User.userProfile.CompanyInfo.ORG_TYPE.ToLower() == "central" && _Tuser.User.userProfile.SalesHierarchyName != null ? _Tuser.User.userProfile.SalesHierarchyName : "Central";
                var _msg = ImsPosLibraryCore.DataAccessLayer.ActivityLog.SetUserActivityLog(_Tuser.User.user, _conString, ImsPosLibraryCore.Models.Session.SessionId, "LogOut Form", "Log Out", null, con_con, "User Logout Successfully.");

                TokenUserList.Remove(_Tuser);
                return true;
            }
            else
            {
                return res > 0;
            }

        }

        // Cleanup token expired users
        public void DeleteExpiredUsers()
        {
            var dbtime = ToUnixEpochDate(DateTime.UtcNow);
            // expiry is compared with whole Unix seconds, so it must be stored in that unit.
            var removeUsers = TokenUserList.Where(x => x.User.expiry < ToUnixEpochDate(DateTime.UtcNow)).ToList();
            if (removeUsers != null && removeUsers.Count > 0)
            {
                foreach (TokenUser tu in removeUsers)
                {
                    TokenUserList.Remove(tu);
                }
            }
        }
        /// <summary>
        /// Rounds to the nearest second; 1970-01-01T00:00:01.6Z gives 2.
        /// </summary>
        private static long ToUnixEpochDate(DateTime date)
            => (long)Math.Round((date.ToUniversalTime() - new DateTimeOffset(1970, 1, 1, 0, 0, 0, TimeSpan.Zero)).TotalSeconds);
    }

    public class TokenUser
    {
        public TokenInfo User { get; set; }
        public string Domain { get; set; }
        public string Token { get; set; }
    }

    public class JwtIssuerOptions
    {
        /// <summary>
        /// 4.1.1.  "iss" (Issuer) Claim - The "iss" (issuer) claim identifies the principal that issued the 
        ///   JWT.  The processing of this claim is generally application specific.  The "iss" value is a case-sensitive string containing a StringOrURI value.  Use of this claim is OPTIONAL.
        /// </summary>
        public string Issuer { get; set; }

        /// <summary>
        /// 4.1.2.  "sub" (Subject) Claim - The "sub" (subject) claim identifies the principal that is the 
        ///   subject of the JWT.  The claims in a JWT are normally statements about the subject.  The subject value MUST either be scoped to be locally unique in the context of the issuer or be globally unique. The processing of this claim is generally application specific.  The "sub" value is a case-sensitive string containing a StringOrURI value.  Use of this claim is OPTIONAL.
        /// </summary>
        public string Subject { get; set; }

        /// <summary>
        /// 4.1.3.  "aud" (Audience) Claim - The "aud" (audience) claim identifies the recipients that the JWT is 
        ///   intended for.  Each principal intended to process the JWT MUST identify itself with a value in the audience claim.  If the principal processing the claim does not identify itself with a value in the "aud" claim when this claim is present, then the JWT MUST be rejected.  In the general case, the "aud" value is an array of case- sensitive strings, each containing a StringOrURI value.  In the special case when the JWT has one audience, the "aud" value MAY be a single case-sensitive string containing a StringOrURI value.  The interpretation of audience values is generally application specific.  Use of this claim is OPTIONAL.
        /// </summary>
        public string Audience { get; set; }
        /// <summary>
        /// setUser copies this into TokenInfo.validFor of each session.
        /// </summary>
        public TimeSpan ValidFor { get; set; } = TimeSpan.FromHours(24);

        /// <summary>
        /// 4.1.4.  "exp" (Expiration Time) Claim - The "exp" (expiration time) claim identifies the expiration time on or after which the JWT MUST NOT be accepted for processing.  The processing of the "exp" claim requires that the current date/time MUST be before the expiration date/time listed in the "exp" claim.
        ///Implementers MAY provide for some small leeway, usually no more than a few minutes, to account for clock skew.  Its value MUST be a number containing a NumericDate value.  Use of this claim is OPTIONAL.
        /// </summary>
        public DateTime Expiration => IssuedAt.Add(ValidFor);

        /// <summary>
        /// 4.1.6.  "iat" (Issued At) Claim - The "iat" (issued at) claim identifies the time at which the JWT was 
        ///   issued.  This claim can be used to determine the age of the JWT.  Its value MUST be a number containing a NumericDate value.  Use of this claim is OPTIONAL.
        /// </summary>
        public DateTime IssuedAt => DateTime.UtcNow;

        /// <summary>
        /// 4.1.5.  "nbf" (Not Before) Claim - The "nbf" (not before) claim identifies the time before which the JWT 
        ///   MUST NOT be accepted for processing.  The processing of the "nbf" claim requires that the current date/time MUST be after or equal to the not-before date/time listed in the "nbf" claim.  Implementers MAY provide for some small leeway, usually no more than a few minutes, to account for clock skew.  Its value MUST be a number containing a NumericDate value.  Use of this claim is OPTIONAL.
        /// </summary>
        public DateTime NotBefore => DateTime.UtcNow;
        /// <summary>
        /// 4.1.7.  "jti" (JWT ID) Claim - The "jti" (JWT ID) claim provides a unique identifier for the JWT.  The 
        ///   identifier value MUST be assigned in a manner that ensures that there is a negligible probability that the same value will be accidentally assigned to a different data object; if the application uses multiple issuers, collisions MUST be prevented among values produced by different issuers as well.  The "jti" claim can be used to prevent the JWT from being replayed.  The "jti" value is a case- sensitive string.  Use of this claim is OPTIONAL.
        /// </summary>
        public Func<Task<string>> JtiGenerator =>
          () => Task.FromResult(Guid.NewGuid().ToString());

        /// <summary>
        /// The signing key to use when generating tokens.
        /// </summary>
        public SigningCredentials SigningCredentials { get; set; }
        public string TokenSecretKey { get; set; }
    }
}
