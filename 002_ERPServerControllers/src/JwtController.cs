/*
 * Issues and refreshes signed JWT bearer tokens for ERP server users, and serves several account,
 * maintenance and diagnostic endpoints. The login, relogin and token-redirect flows each call a
 * Login helper that validates the user and loads the user's profile into the _userProfile field.
 * Each flow then builds sub, jti, iat and one custom claim, signs them with the configured
 * JwtIssuerOptions, adjusts the profile and registers the token with AppState in its "Bearer
 * "-prefixed form. Later authorized calls find the caller by passing the request to
 * AppState.GetConnectingUser, and logout removes the stored token. Most actions turn exceptions
 * into a FunctionResponse with status "error".
 */
using System;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Security.Claims;
using System.Security.Principal;
using System.Threading.Tasks;
using Dapper;
using ERPServer.DataAccess;
using ERPServer.Models.Dto;
using ERPServer.Options;
using ImsPosLibraryCore.DataAccessLayer;
using ImsPosLibraryCore.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;

namespace ERPServer.Controllers
{
    /// <summary>
    /// State moves between private helpers and actions through instance fields. This works because
    /// ASP.NET Core creates a new controller instance for each request by default.
    /// </summary>
    public class JwtController : Controller
    {
        /// <summary>
        /// Issuer settings used by every token-building action: issuer, audience, signing
        /// credentials, jti generator and lifetime values.
        /// </summary>
        private readonly JwtIssuerOptions _jwtOptions;
        private readonly ILogger _logger;
        /// <summary>
        /// Indented JSON settings. Actions that pre-serialize their responses use them, so the
        /// client receives JSON text rather than an object the framework formats.
        /// </summary>
        private readonly JsonSerializerSettings _serializerSettings;
        Login _login;
        /// <summary>
        /// Written by GetClaimsIdentity or ReloginGetClaimsIdentity, then read and changed by the
        /// calling action later in the same request. It is meaningful only after one of those
        /// helpers has run with status "ok".
        /// </summary>
        UserProfile _userProfile;
        private readonly ERPServer.DataAccess.UserManagerDal _userManagerDal;
        /// <summary>
        /// Shared store of signed-in users, keyed by the "Bearer "-prefixed token string. Actions
        /// write to it with setUser and read it back with GetConnectingUser.
        /// </summary>
        AppState _appState;

        /// <summary>
        /// All dependencies are injected. The issuer options are checked before the other fields
        /// are assigned.
        /// </summary>
        public JwtController(IOptions<JwtIssuerOptions> jwtOptions, ILoggerFactory loggerFactory, Login login, AppState appState,ERPServer.DataAccess.UserManagerDal userManagerDal)
        {
            try
            {
                _jwtOptions = jwtOptions.Value;
                // Rejects null options, a non-positive ValidFor, missing signing credentials or a
                // missing jti generator before any token can be built.
                ThrowIfInvalidOptions(_jwtOptions);

                _logger = loggerFactory.CreateLogger<JwtController>();

                _serializerSettings = new JsonSerializerSettings
                {
                    Formatting = Formatting.Indented
                };
                _login = login;
                _appState = appState;
                this._userManagerDal = userManagerDal;
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Login endpoint. It validates the posted credentials, signs a token, filters the user's
        /// menu rights, and returns token, profile, settings and ports as one JSON string.
        /// </summary>
        [HttpPost, AllowAnonymous, Route("api/jwt")]
        public async Task<IActionResult> Get([FromBody] ApplicationUser applicationUser)
        {
            try
            {

                // Must run first, because it fills _userProfile, which every later step of this
                // action reads.
                var responseIdentity = await GetClaimsIdentity(applicationUser, "");
                var identity = responseIdentity;
                // On a failed login, the Login helper's own FunctionResponse goes back unchanged
                // with a 400, and nothing is stored in AppState.
                if (identity.status != "ok")
                {
                    _logger.LogInformation($"Invalid username ({applicationUser.username}) or password");
                    return BadRequest(identity);
                }

                // The token expires one year after this local time. The expires_in value reported
                // below comes from ValidFor instead. The claims copy the "Tripureswor" claim from
                // the identity built in GetClaimsIdentity, which always adds it, so FindFirst does
                // not return null here.
                var now = DateTime.Now;

                // Specifically add the jti (random nonce), iat (issued timestamp), and sub (subject/user) claims.
                // You can add other claims here, if you want:
                var claims = new Claim[]
                {
                    new Claim(JwtRegisteredClaimNames.Sub, applicationUser.username),
                    new Claim(JwtRegisteredClaimNames.Jti, await _jwtOptions.JtiGenerator()),
                    new Claim(JwtRegisteredClaimNames.Iat, ToUnixEpochDate(_jwtOptions.IssuedAt).ToString(), ClaimValueTypes.Integer64),
                    (identity.result as ClaimsIdentity).FindFirst("Tripureswor"),
                };

                // Create the JWT security token and encode it.
                var jwt = new JwtSecurityToken(
                    issuer: _jwtOptions.Issuer,
                    audience: _jwtOptions.Audience,
                    claims: claims,
                    notBefore: _jwtOptions.NotBefore,
                    expires: now.AddYears(1),
                    signingCredentials: _jwtOptions.SigningCredentials);

                // Settings depend on the isOffline flag sent by the client in the login body.
                SystemSettings systemSetting = _login.getSettingForClientNew(applicationUser.isOffline);
                string encodedJwt = new JwtSecurityTokenHandler().WriteToken(jwt);

                // Replaces the profile's menu rights with a filtered list, based on the settings
                // just loaded, the offline flag and the user name. This happens before the profile
                // is serialized, so the response and the stored user both carry the filtered
                // rights.
                _userProfile.menuRights = this._userManagerDal.FilterMenuRights(_userProfile.menuRights, systemSetting, applicationUser.isOffline, applicationUser.username);


                // expires_in is ValidFor in whole seconds. For example, a ValidFor of 2 hours
                // gives 7200.
                var response = new
                {
                    token = "Bearer " + encodedJwt,
                    expires_in = (int)_jwtOptions.ValidFor.TotalSeconds,
                    profile = _userProfile,
                    systemSetting = systemSetting,
                    ports = _login.getPorts(applicationUser.isOffline)
                };

                // Serialization happens before setUser, so the returned JSON matches the profile
                // at this point.
                var json = JsonConvert.SerializeObject(response, _serializerSettings);

                //add user to stored users
                _appState.setUser(response.token, applicationUser.username, applicationUser.password, 2, DateTime.UtcNow, response.profile, systemSetting ,_userProfile.CompanyInfo.PhiscalID, _userProfile.CompanyInfo.INITIAL);

                // The token stored in AppState is the same "Bearer "-prefixed string the client
                // receives. A client that sends it back verbatim in the Authorization header can
                // therefore be matched by later calls.
                return new OkObjectResult(json);
            }
            catch (System.Exception ex)
            {
                // Any failure, including one during profile filtering or storage, reaches the
                // client as HTTP 200 with status "error" and the exception message.
                FunctionResponse result = new FunctionResponse() { status = "error", result = ex.Message };
                return new OkObjectResult(result);
            }

        }

        /// <summary>
        /// Logout takes the caller's Authorization header and drops the matching entry from
        /// AppState.
        /// </summary>
        [HttpGet, Authorize, Route("api/logout")]
        public async Task<IActionResult> LogOut()
        {
            try
            {
                Microsoft.Extensions.Primitives.StringValues authHeader;
                // If the header is absent, authHeader stays an empty StringValues, and removeUser
                // gets that empty value.
                this.Request.Headers.TryGetValue("Authorization", out authHeader);
                // Resets a static value. Because it is static, the change applies across the whole
                // process and is not limited to this user.
                DataConverter.ConvertForNepali = "";
                // removeUser reports whether a stored token matched. The two branches differ only
                // in the response they build.
                if (_appState.removeUser(authHeader))
                {
                    string json = string.Empty;
                    FunctionResponse modelResponse = new FunctionResponse();
                    modelResponse.status = "ok";
                    modelResponse.result = "Logged out";
                    json = JsonConvert.SerializeObject(modelResponse, _serializerSettings);
                    return Ok(json);
                }
                else
                {
                    FunctionResponse modelResponse = new FunctionResponse();
                    modelResponse.status = "error";
                    modelResponse.result = "token not found";
                    // On failure only the message string is serialized, not the whole
                    // FunctionResponse, so the client gets a JSON string without a status field.
                    var json = JsonConvert.SerializeObject(modelResponse.result, _serializerSettings);
                    return Ok(json);
                }
            }
            catch (Exception exc)
            {
                FunctionResponse modelResponse = new FunctionResponse();
                modelResponse.status = "error";
                modelResponse.result = exc.Message;
                // As in the not-found branch, only the exception message is serialized, but here
                // it returns with a 400.
                var json = JsonConvert.SerializeObject(modelResponse.result, _serializerSettings);
                return BadRequest(json);
            }
        }

        /// <summary>
        /// Each check throws with the offending option's name, so a misconfigured issuer fails when
        /// the controller is constructed.
        /// </summary>
        private static void ThrowIfInvalidOptions(JwtIssuerOptions options)
        {
            if (options == null) throw new ArgumentNullException(nameof(options));

            // Zero also counts as invalid, because the check is less-than-or-equal.
            if (options.ValidFor <= TimeSpan.Zero)
            {
                throw new ArgumentException("Must be a non-zero TimeSpan.", nameof(JwtIssuerOptions.ValidFor));
            }

            if (options.SigningCredentials == null)
            {
                throw new ArgumentNullException(nameof(JwtIssuerOptions.SigningCredentials));
            }

            if (options.JtiGenerator == null)
            {
                throw new ArgumentNullException(nameof(JwtIssuerOptions.JtiGenerator));
            }
        }

        /// <returns>Date converted to seconds since Unix epoch (Jan 1, 1970, midnight UTC).</returns>
        private static long ToUnixEpochDate(DateTime date)
            => (long)Math.Round((date.ToUniversalTime() -
                                 new DateTimeOffset(1970, 1, 1, 0, 0, 0, TimeSpan.Zero))
                                .TotalSeconds);

        /// <summary>
        /// The subdomain parameter is not read. The identity is built only after the Login helper
        /// returns status "ok".
        /// </summary>
        private async Task<FunctionResponse> GetClaimsIdentity(ApplicationUser user, string subdomain = "")
        {

            FunctionResponse response = await _login.getLoginInfo(user);
            // The profile is captured before the status check, so on failure _userProfile holds
            // whatever non-UserProfile result was returned, or null.
            _userProfile = response.result as UserProfile;
            if (response.status != "ok")
            {
                return response;
            }
            FunctionResponse res = new FunctionResponse();
            res.status = "ok";
            // The identity uses authentication type "Token" and carries one fixed custom claim,
            // which the token actions copy into the JWT.
            res.result = new ClaimsIdentity(new GenericIdentity(user.username, "Token"),
                    new[] {
                    new Claim("Tripureswor", "Nepal")
                    });
            return res;


        }
        /// <summary>
        /// Anonymous health check that returns a fixed FunctionResponse without touching any other
        /// state.
        /// </summary>
        [HttpGet, AllowAnonymous, Route("api/CheckConnection")]
        public async Task<IActionResult> TestApi()
        {
            return new OkObjectResult(new FunctionResponse(){status="ok",result="Connection is ok!",RefNo="10110"});
        }

        /// <summary>
        /// Returns the stored profile of the user whose token is on the request. Any exception
        /// while resolving the user becomes a 400 "You are not Authorised".
        /// </summary>
        [HttpGet, Authorize, Route("api/authConfiguration")]
        public async Task<IActionResult> configureAuthentication()
        {
            try
            {
                ConnectingUser user = _appState.GetConnectingUser(this.Request);
                return new OkObjectResult(new FunctionResponse() { status = "ok", result = user.userProfile });
            }
            catch
            {
                return BadRequest(
                    new FunctionResponse() { status = "error", result = "You are not Authorised" }
                    );
            }
        }

        /// <summary>
        /// Sends one mail through the SMTP host and port from the "Smtp" configuration section,
        /// using the sender credentials passed as query values. It has no result, so the caller
        /// cannot tell success from failure.
        /// </summary>
        [HttpGet, Authorize, Route("api/TestEmail")]
        public void SendEmail(string _senderEmailAddress,string _senderPassword, string receiverEmailAddress, string subject, string body)
        {

            try
            {
                var smtp = HttpContext.RequestServices.GetRequiredService<IConfiguration>().GetSection("Smtp");
                // The connection always asks for SSL. The port is read as an int from the same
                // section.
                var client = new System.Net.Mail.SmtpClient(smtp["Host"], smtp.GetValue<int>("Port"))
                {
                    Credentials = new System.Net.NetworkCredential(_senderEmailAddress, _senderPassword),
                    EnableSsl = true
                };
                client.Send(_senderEmailAddress, receiverEmailAddress, subject, body);
            }
            catch (System.Exception ec)
            {
                // Send failures are only written to the console, and the request still completes
                // normally.
                Console.WriteLine("Exception sending email." + Environment.NewLine + ec?.ToString());

            }
        }
        /// <summary>
        /// Anonymous price lookup for one item code. Failures return HTTP 200 with status "error".
        /// </summary>
        [HttpGet, AllowAnonymous, Route("api/getSingleItemPrice")]
        public async Task<IActionResult> getSingleItemPrice(string mcode)
        {
            try
            {
                var response = await _login.getSingleItemPrice(mcode);
                return new OkObjectResult(response);

            }
            catch (Exception ex)
            {

                return new OkObjectResult(new FunctionResponse { status = "error", result = ex.Message });
            }
        }
        /// <summary>
        /// The user is resolved before the try, so an exception there is not turned into an error
        /// FunctionResponse.
        /// </summary>
        [HttpPost, Authorize, Route("api/changePassword")]
        public async Task<IActionResult> changePassword([FromBody] object userData)
        {
            ConnectingUser connectingUser = _appState.GetConnectingUser(this.Request);
            try
            {
                // The raw request body is passed through untyped, and the Login helper interprets
                // it.
                var response = await _login.changePassword(connectingUser, userData);
                return new OkObjectResult(response);

            }
            catch (Exception ex)
            {

                return new OkObjectResult(new FunctionResponse { status = "error", result = ex.Message });
            }
        }
        /// <summary>
        /// Runs the Login helper's update against the caller's own database, using the connection
        /// string stored for their token.
        /// </summary>
        [HttpGet, Authorize, Route("api/updateDatabaseNewSP")]
        public async Task<IActionResult> updateDatabaseNewSP()
        {
            try
            {
                ConnectingUser user = _appState.GetConnectingUser(this.Request);
                var response = await _login.updateDatabaseNewSP(user.userConnectionString);
                return new OkObjectResult(response);

            }
            catch (Exception ex)
            {

                return new OkObjectResult(new FunctionResponse { status = "error", result = ex.Message });
            }
        }
        /// <summary>
        /// Same pattern as updateDatabaseNewSP, using the helper's query update instead.
        /// </summary>
        [HttpGet, Authorize, Route("api/updateDatabaseNewQuery")]
        public async Task<IActionResult> updateDatabaseNewQuery()
        {
            try
            {
                ConnectingUser user = _appState.GetConnectingUser(this.Request);
                var response = await _login.updateDatabaseNewQuery(user.userConnectionString);
                return new OkObjectResult(response);

            }
            catch (Exception ex)
            {

                return new OkObjectResult(new FunctionResponse { status = "error", result = ex.Message });
            }
        }
        /// <summary>
        /// Anonymous preview of a bill format for one voucher, using a fixed PhiscalID and the
        /// tenant database found by domain.
        /// </summary>
        [HttpGet, AllowAnonymous, Route("api/getTestprintFormat")]
        public async Task<IActionResult> getTestprintFormat(string VCHRNO, string DIVISION, string domain)
        {
            try
            {
                string PhiscalID = "019/20";
                // Looks up the tenant connection string in the master database by the given
                // domain.
                var conn = _login.GetConnectionStringFromDb(_login.getMasterConn(), domain);
                var response = await _login.GetReprintCaptionTest(VCHRNO, PhiscalID, DIVISION, conn);
                // The voucher type comes from the first two characters of VCHRNO. A VCHRNO shorter
                // than two characters makes Substring throw, which ends in the 400 below.
                var str = await _login.getDynamicBillStringTest(conn, GlobalClass.GetVoucherType(VCHRNO.Substring(0, 2)), VCHRNO, DIVISION, PhiscalID, false, response);
                return new OkObjectResult(new FunctionResponse { status = "ok", result = str });

            }
            catch (Exception ex)
            {

                // Reports the innermost exception's message, so wrapped database errors reach the
                // client directly.
                return new BadRequestObjectResult(new FunctionResponse { status = "error", result = ex.GetBaseException().Message });
            }
        }

        /// <summary>
        /// Re-issues a token for an already connected user. It can switch division, warehouse and
        /// PhiscalID, and it reloads the offline flag and fiscal-year dates from the user's
        /// database.
        /// </summary>
        [HttpPost, AllowAnonymous, Route("api/Relogin")]
        public async Task<IActionResult> Relogin([FromBody] ApplicationUser applicationUser)
        {
            try
            {
                // Values chosen by the client are captured first. Empty ones are later replaced by
                // the current profile's values.
                string userChoosenDivision = applicationUser.division;
                string userChoosenWarehouse = applicationUser.warehouse;
                string userChoosenPhiscalId = applicationUser.PhiscalId;
                // The existing session is found from this request, so the relogin works against
                // the caller's stored connection string.
                ConnectingUser cUser = _appState.GetConnectingUser(this.Request);

                // Fills _userProfile through the relogin variant of the Login helper. Every later
                // profile edit in this action depends on it.
                var responseIdentity = await ReloginGetClaimsIdentity(cUser, applicationUser, "");
                var identity = responseIdentity;
                if (identity.status != "ok")
                {
                    _logger.LogInformation($"Invalid username (" + applicationUser.username + "))");
                    return BadRequest(identity);
                }

                // Specifically add the jti (random nonce), iat (issued timestamp), and sub (subject/user) claims.
                // You can add other claims here, if you want:
                var claims = new Claim[]
                {
                    new Claim(JwtRegisteredClaimNames.Sub, applicationUser.username),
                    new Claim(JwtRegisteredClaimNames.Jti, await _jwtOptions.JtiGenerator()),
                    new Claim(JwtRegisteredClaimNames.Iat, ToUnixEpochDate(_jwtOptions.IssuedAt).ToString(), ClaimValueTypes.Integer64),
                    (identity.result as ClaimsIdentity).FindFirst("Tripureswor"),
                };

                // Create the JWT security token and encode it.
                var jwt = new JwtSecurityToken(
                    issuer: _jwtOptions.Issuer,
                    audience: _jwtOptions.Audience,
                    claims: claims,
                    notBefore: _jwtOptions.NotBefore,
                    expires: _jwtOptions.Expiration,
                    signingCredentials: _jwtOptions.SigningCredentials);

                // Unlike the login action, this token's expiry comes from the configured
                // Expiration option.
                string encodedJwt = new JwtSecurityTokenHandler().WriteToken(jwt);

                string con = cUser.userConnectionString;
                using (var connection = new System.Data.SqlClient.SqlConnection(con))
                {
                    // The offline flag sent by the client is overwritten by the database setting.
                    // ISNULL turns a NULL column into 0.
                    applicationUser.isOffline = connection.ExecuteScalar<int>(@"SELECT ISNULL(ENABLEOFFLINESALE,0) FROM SETTING");
                    _userProfile.isOffline = applicationUser.isOffline;
                }


                // Loaded after the offline flag is refreshed, so the settings match the database
                // value rather than the client's.
                SystemSettings systemSetting = _login.getSettingForClientNew(applicationUser.isOffline);

                // Division changes apply only when the client sends one.
                if (!String.IsNullOrEmpty(userChoosenDivision))
                {
                    string divisionName = "";
                    using (var connection = new System.Data.SqlClient.SqlConnection(con))
                    {
                        // Finds the division's display name by its INITIAL code.
                        divisionName = connection.ExecuteScalar<string>(@"select NAME from DIVISION where INITIAL =@userChoosenDivision", new { userChoosenDivision });
                    }
                    // The name is replaced only when found, but userDivision takes the chosen code
                    // either way.
                    if (!string.IsNullOrEmpty(divisionName))
                        _userProfile.divisionName = divisionName;
                    _userProfile.userDivision = userChoosenDivision;
                }

                // Empty warehouse or PhiscalID values fall back to the current profile. For
                // example, an empty PhiscalId keeps CompanyInfo.PhiscalID as it is.
                if (String.IsNullOrEmpty(userChoosenWarehouse))
                {
                    userChoosenWarehouse = _userProfile.userWarehouse;
                }
                if (String.IsNullOrEmpty(userChoosenPhiscalId))
                {
                    userChoosenPhiscalId = _userProfile.CompanyInfo.PhiscalID;
                }

                // Both profile copies of PhiscalID are set before the queries below, because the
                // queries read the ID from CompanyInfo.
                _userProfile.CompanyInfo.PhiscalID = userChoosenPhiscalId;
                _userProfile.PhiscalYearInfo.PhiscalID = userChoosenPhiscalId;
                using (var con1 = new System.Data.SqlClient.SqlConnection(con))
                {
                    // Begin and end dates are read for the chosen PhiscalID and then copied into
                    // PhiscalYearInfo, so both profile sections agree.
                    _userProfile.CompanyInfo.FBDATE = con1.ExecuteScalar<DateTime>(@"select Begindate from PhiscalYear where PhiscalID = @PhiscalID", new
                    {
                        PhiscalID = _userProfile.CompanyInfo.PhiscalID,
                    });
                    _userProfile.CompanyInfo.FEDATE = con1.ExecuteScalar<DateTime>(@"select EndDate from PhiscalYear where PhiscalID = @PhiscalID", new
                    {
                        PhiscalID = _userProfile.CompanyInfo.PhiscalID,
                    });
                    _userProfile.PhiscalYearInfo.BeginDate = _userProfile.CompanyInfo.FBDATE;
                    _userProfile.PhiscalYearInfo.EndDate = _userProfile.CompanyInfo.FEDATE;
                }
                _userProfile.userWarehouse = userChoosenWarehouse;

                // Unlike the login response, this one carries no ports entry.
                var response = new
                {
                    token = "Bearer " + encodedJwt,
                    expires_in = (int)_jwtOptions.ValidFor.TotalSeconds,
                    profile = _userProfile,
                    systemSetting = systemSetting
                };

                var json = JsonConvert.SerializeObject(response, _serializerSettings);

                //add user to stored users
                _appState.setUser(response.token, applicationUser.username, applicationUser.password, 2, DateTime.UtcNow, response.profile, systemSetting, _userProfile.CompanyInfo.PhiscalID, _userProfile.CompanyInfo.INITIAL);
                // The refreshed profile and settings are stored under the new token, replacing
                // nothing else in AppState.
                return new OkObjectResult(json);
            }
            catch (Exception ex)
            {
                FunctionResponse result = new FunctionResponse() { status = "error", result = ex.Message };
                return new OkObjectResult(result);
            }

        }

        /// <summary>
        /// Runs the Login helper's year-end carry-over for the caller. Its status maps to 200 for
        /// "ok" and 400 otherwise.
        /// </summary>
        [HttpPost, Authorize, Route("api/yearEndingInventory")]
        public async Task<IActionResult> yearEndingInventory([FromQueryAttribute] int isCarriedOn, [FromQueryAttribute] string division = "")
        {
            try
            {
                ConnectingUser connectingUser = _appState.GetConnectingUser(this.Request);

                // This helper is called synchronously, even though the action is async.
                var number = _login.CalculateFromLastYear(connectingUser, isCarriedOn, division);
                if (number.status == "ok")
                {
                    return new OkObjectResult(number);
                }
                else
                {
                    return new BadRequestObjectResult(number);
                }

            }
            catch (Exception ex)
            {
                // An exception returns 400 with only the JSON-encoded message string.
                return new BadRequestObjectResult(JsonConvert.SerializeObject(ex.Message));
            }
        }
        /// <summary>
        /// Same flow as GetClaimsIdentity, but validation uses the relogin helper with the
        /// connected user's session.
        /// </summary>
        private async Task<FunctionResponse> ReloginGetClaimsIdentity(ConnectingUser conUser, ApplicationUser user, string subdomain = "")
        {

            FunctionResponse response = await _login.getReLoginInfo(conUser, user);
            _userProfile = response.result as UserProfile;
            if (response.status != "ok")
            {
                return response;
            }
            FunctionResponse res = new FunctionResponse();
            res.status = "ok";
            res.result = new ClaimsIdentity(new GenericIdentity(user.username, "Token"),
                    new[] {
                    new Claim("Tripureswor", "Nepal")
                    });
            return res;


        }

        /// <summary>
        /// Password change for the connected user. A null body throws on purpose, so it reaches the
        /// same error response as any other failure.
        /// </summary>
        [HttpPost, Authorize, Route("api/changeOldPassword")]
        public async Task<IActionResult> changeOldPassword([FromBody] ChangePasswordDto data)
        {
            try
            {
                if (data == null)
                {
                    throw new Exception("Request Body is empty");
                }
                ConnectingUser connectingUser = _appState.GetConnectingUser(this.Request);
                var response = await _login.changeOldPassword(connectingUser, data);
                if (response.status == "ok")
                {
                    var json = JsonConvert.SerializeObject(response, _serializerSettings);
                    return new OkObjectResult(json);
                }
                else
                {
                    // A non-ok helper result is serialized without indentation and sent with a
                    // 400.
                    return new BadRequestObjectResult(JsonConvert.SerializeObject(response));
                }


            }
            catch (Exception ex)
            {
                // Every exception, including the empty-body case, returns HTTP 200 with the "Error
                // on authorization:" prefix.
                return new OkObjectResult(new FunctionResponse { status = "error", result = "Error on authorization:" + ex.Message });
            }
        }

        /// <summary>
        /// Anonymous sign-in from a token in the request body. It turns the token into credentials,
        /// adopts the token as this request's Authorization header, and then follows the relogin
        /// path to issue a fresh token.
        /// </summary>
        [HttpPost, AllowAnonymous, Route("api/getUserCredentialsFromToken")]
        public async Task<IActionResult> getUserCredentialsFromToken([FromBody] Login.TOKEN bodyObj)
        {
            try
            {
                var applicationUser = new ApplicationUser();
                // result, result2 and result3 hold username, password and PhiscalID in that order.
                // If any of them is null, ToString throws and the catch returns an error.
                var res = await getRedirectUserCredentials(bodyObj);
                applicationUser.username = res.result.ToString();
                applicationUser.password = res.result2.ToString();
                applicationUser.port = bodyObj.port;
                var userChoosenPhiscalId = res.result3.ToString();

                // The body's token is written into the request headers so that GetConnectingUser,
                // which reads the request, can find the session even though this route is
                // anonymous.
                Request.Headers.Authorization = bodyObj.token;
                ConnectingUser connectingUser = _appState.GetConnectingUser(this.Request);
                // Runs before the status check below and sets _userProfile.
                var responseIdentity = await ReloginGetClaimsIdentity(connectingUser, applicationUser, "");
                var identity = responseIdentity;
                // The status checked here is the credential lookup's, not the identity response's.
                if (res.status != "ok")
                {
                    _logger.LogInformation($"Invalid username ({applicationUser.username}) or password");
                    return BadRequest(res);
                }

                // As in the login action, the token expires one year after this local time.
                var now = DateTime.Now;


                // Specifically add the jti (random nonce), iat (issued timestamp), and sub (subject/user) claims.
                // You can add other claims here, if you want:
                var claims = new Claim[]
                {
                    new Claim(JwtRegisteredClaimNames.Sub, applicationUser.username),
                    new Claim(JwtRegisteredClaimNames.Jti, await _jwtOptions.JtiGenerator()),
                    new Claim(JwtRegisteredClaimNames.Iat, ToUnixEpochDate(_jwtOptions.IssuedAt).ToString(), ClaimValueTypes.Integer64),
                    (identity.result as ClaimsIdentity).FindFirst("Tripureswor"),
                };

                // Create the JWT security token and encode it.
                var jwt = new JwtSecurityToken(
                    issuer: _jwtOptions.Issuer,
                    audience: _jwtOptions.Audience,
                    claims: claims,
                    notBefore: _jwtOptions.NotBefore,
                    expires: now.AddYears(1),
                    signingCredentials: _jwtOptions.SigningCredentials);

                // The offline flag is refreshed from the session's database, as in Relogin, before
                // settings are loaded.
                string con = connectingUser.userConnectionString;
                using (var connection = new System.Data.SqlClient.SqlConnection(con))
                {
                    applicationUser.isOffline = connection.ExecuteScalar<int>(@"SELECT ISNULL(ENABLEOFFLINESALE,0) FROM SETTING");
                    _userProfile.isOffline = applicationUser.isOffline;
                }


                //check if phiscal id is given; if given then make configuration changes
                if (String.IsNullOrEmpty(userChoosenPhiscalId))
                {
                    userChoosenPhiscalId = _userProfile.CompanyInfo.PhiscalID;
                }

                // Both profile copies of PhiscalID are set first, because the date queries read it
                // from CompanyInfo.
                _userProfile.CompanyInfo.PhiscalID = userChoosenPhiscalId;
                _userProfile.PhiscalYearInfo.PhiscalID = userChoosenPhiscalId;
                using (var con1 = new System.Data.SqlClient.SqlConnection(con))
                {
                    _userProfile.CompanyInfo.FBDATE = con1.ExecuteScalar<DateTime>(@"select Begindate from PhiscalYear where PhiscalID = @PhiscalID", new
                    {
                        PhiscalID = _userProfile.CompanyInfo.PhiscalID,
                    });
                    _userProfile.CompanyInfo.FEDATE = con1.ExecuteScalar<DateTime>(@"select EndDate from PhiscalYear where PhiscalID = @PhiscalID", new
                    {
                        PhiscalID = _userProfile.CompanyInfo.PhiscalID,
                    });
                    _userProfile.PhiscalYearInfo.BeginDate = _userProfile.CompanyInfo.FBDATE;
                    _userProfile.PhiscalYearInfo.EndDate = _userProfile.CompanyInfo.FEDATE;
                }
                //check if phiscal id is given; if given then make configuration changes ends


                SystemSettings systemSetting = _login.getSettingForClientNew(applicationUser.isOffline);
                string encodedJwt = new JwtSecurityTokenHandler().WriteToken(jwt);

                // Returns the same shape as the login response, including ports for the refreshed
                // offline flag.
                var response = new
                {
                    token = "Bearer " + encodedJwt,
                    expires_in = (int)_jwtOptions.ValidFor.TotalSeconds,
                    profile = _userProfile,
                    systemSetting = systemSetting,
                    ports = _login.getPorts(applicationUser.isOffline)
                };

                var json = JsonConvert.SerializeObject(response, _serializerSettings);

                //add user to stored users

                _appState.setUser(response.token, applicationUser.username, applicationUser.password, 2, DateTime.UtcNow, response.profile, systemSetting, _userProfile.CompanyInfo.PhiscalID, _userProfile.CompanyInfo.INITIAL);


                return new OkObjectResult(json);
            }
            catch (System.Exception ex)
            {
                FunctionResponse result = new FunctionResponse() { status = "error", result = ex.Message };
                return new OkObjectResult(result);
            }

        }

        /// <summary>
        /// Thin wrapper that returns the Login helper's response unchanged, including its status.
        /// </summary>
        private async Task<FunctionResponse> getRedirectUserCredentials(Login.TOKEN tokenObj)
        {
            FunctionResponse response = await _login.getUserCredentialsFromToken(tokenObj);
            return response;


        }

        /// <summary>
        /// Deletes the user described in the body on behalf of the connected user. Status,
        /// null-body and exception handling match changeOldPassword.
        /// </summary>
        [HttpPost, Authorize, Route("api/deleteUser")]
        public async Task<IActionResult> deleteUser([FromBody] ApplicationUser data)
        {
            try
            {
                // A missing body throws into the catch below, which returns HTTP 200 with status
                // "error".
                if (data == null)
                {
                    throw new Exception("Request Body is empty");
                }
                ConnectingUser user = _appState.GetConnectingUser(this.Request);

                var response = await _login.deleteUser(user, data);
                if (response.status == "ok")
                {
                    var json = JsonConvert.SerializeObject(response, _serializerSettings);
                    return new OkObjectResult(json);
                }
                else
                {
                    return new BadRequestObjectResult(JsonConvert.SerializeObject(response));
                }


            }
            catch (Exception ex)
            {
                return new OkObjectResult(new FunctionResponse { status = "error", result = "Error on authorization:" + ex.Message });
            }
        }
    }
}
