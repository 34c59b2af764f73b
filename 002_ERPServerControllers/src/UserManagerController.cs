/*
 * Exposes HTTP endpoints for user profiles, user rights, roles and POS rights by delegating each
 * request to UserManagerDal. Every action first resolves the calling user from the request through
 * AppState and passes it as the first argument to the data-access call, together with any route,
 * query or body values. Each action then branches on the returned object's status: "ok" sends the
 * whole response object, serialized with Newtonsoft to a JSON string, as a 200 result. Any other
 * status sends only its result member, serialized the same way, as a 400 result.
 */
using ERPServer.DataAccess;
using ERPServer.Options;
using ImsPosLibraryCore.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
namespace ERPServer.Controllers
{
    /// <summary>
    /// Applies to every action below, so only requests that pass the configured authentication
    /// reach these methods.
    /// </summary>
    [Authorize]
    public class UserManagerController : Controller
    {
        /// <summary>
        /// Supplied by dependency injection, and used by every action for the actual reads and
        /// writes.
        /// </summary>
        UserManagerDal _userManager;
        public UserManagerController(UserManagerDal uManager, AppState appState) 
        {
            _userManager = uManager;
            _appState = appState;
        }
        /// <summary>
        /// Getter-only, so the constructor is the only place it is assigned; it turns each incoming
        /// request into the ConnectingUser passed to the data layer.
        /// </summary>
        private AppState _appState { get; }

        //user profile
        [HttpPost, Route("api/saveUser")]
        public IActionResult saveUser([FromBody] FunctionRequest<Userprofile> obj)
        {
            ConnectingUser appUser = _appState.GetConnectingUser(Request);
            // The typed request wrapper is forwarded unchanged; any validation of the profile
            // happens inside the data layer, not here.
            var rsp = _userManager.saveUser(appUser, obj);
            // Exact, case-sensitive string comparison, so any other status value, including null,
            // takes the error branch.
            if (rsp.status == "ok")
            {
                var jsonObj = JsonConvert.SerializeObject(rsp);
                return new OkObjectResult(jsonObj);
            }
            else
            {
                // On failure only the result member is returned, without the status wrapper, so
                // clients see different JSON shapes for success and error.
                var jsonObj = JsonConvert.SerializeObject(rsp.result);
                return new BadRequestObjectResult(jsonObj);
            }
        }
        /// <summary>
        /// Takes the username from the path, while the getUser endpoint below takes it from the
        /// query string; both call the same getUserProfile method.
        /// </summary>
        [HttpGet, Route("api/getUserByUserName/{username}")]
        public IActionResult getUser(string username)
        {
            ConnectingUser appUser = _appState.GetConnectingUser(Request);
            // Declared dynamic, so status and result are resolved at runtime; a returned object
            // without those members fails when they are accessed rather than at compile time.
            dynamic data = _userManager.getUserProfile(appUser,username);
            if (data.status == "ok")
            {
                var jsonObj = JsonConvert.SerializeObject(data);
                return new OkObjectResult(jsonObj);
            }
            else
            {
                var jsonObj = JsonConvert.SerializeObject(data.result);
                return new BadRequestObjectResult(jsonObj);
            }
        }
        [HttpGet, Route("api/getUser")]
        public IActionResult getUserByUserName([FromQuery] string username)
        {
            ConnectingUser appUser = _appState.GetConnectingUser(Request);
            dynamic data = _userManager.getUserProfile(appUser,username);
            if (data.status == "ok")
            {
                var jsonObj = JsonConvert.SerializeObject(data);
                return new OkObjectResult(jsonObj);
            }
            else
            {
                var jsonObj = JsonConvert.SerializeObject(data.result);
                return new BadRequestObjectResult(jsonObj);
            }
        }
        [HttpGet, Route("api/getUserRightList")]
        public IActionResult getuserRightList([FromQuery] string username = "")
        {
            ConnectingUser appUser = _appState.GetConnectingUser(Request);
            dynamic data = _userManager.getUserRightList(appUser,username);
            if (data.status == "ok")
            {
                var jsonObj = JsonConvert.SerializeObject(data);
                return new OkObjectResult(jsonObj);
            }
            else
            {
                var jsonObj = JsonConvert.SerializeObject(data.result);
                return new BadRequestObjectResult(jsonObj);
            }
        }
        //user profile
        [HttpGet, Route("api/getUserList")]
        public IActionResult getUserList()
        {
            ConnectingUser appUser = _appState.GetConnectingUser(Request);
            dynamic res = _userManager.getUserList(appUser);
            // Serialized before the status check; the error branch serializes result separately
            // instead of reusing this string.
            var jsonObj = JsonConvert.SerializeObject(res);
            if (res.status == "ok")
            {
                return new OkObjectResult(jsonObj);
            }
            else
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(res.result));
            }
        }
        //role
        [HttpPost, Route("api/saveRole")]
        public IActionResult saveRole([FromBody] dynamic obj)
        {
            ConnectingUser appUser = _appState.GetConnectingUser(Request);
            dynamic response =_userManager.saveRole(appUser, obj);
            if (response.status == "ok")
            {
                var returnValue = JsonConvert.SerializeObject(response);
                return new OkObjectResult(returnValue);
            }
            else
            {
                var returnValue = JsonConvert.SerializeObject(response.result);
                return new BadRequestObjectResult(returnValue);
            }
        }
        [HttpGet("api/getRole")]
        public IActionResult getRole([FromQuery] string roleName, [FromQuery] string port)
        {
            ConnectingUser appUser = _appState.GetConnectingUser(Request);
            var res = _userManager.getRole(appUser, roleName, port);
            var jsonObj = JsonConvert.SerializeObject(res);
            if (res.status == "ok")
            {
                return new OkObjectResult(jsonObj);
            }
            else
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(res.result));
            }
        }
        [HttpGet, Route("api/getRoleList")]
        public IActionResult getRoleList()
        {
            ConnectingUser appUser = _appState.GetConnectingUser(Request);
            dynamic rsp = _userManager.getRoleList(appUser);
            if (rsp.status == "ok")
            {
                var response = JsonConvert.SerializeObject(rsp);
                return new OkObjectResult(response);
            }
            else
            {
                var returnValue = JsonConvert.SerializeObject(rsp.result);
                return new BadRequestObjectResult(returnValue);
            }
        }
        //pos right
        [HttpGet, Route("api/getPosRights")]
        public IActionResult getPosRights()
        {
            ConnectingUser appUser = _appState.GetConnectingUser(Request);
            dynamic data = _userManager.getPosRights(appUser);
            if (data.status == "ok")
            {
                var jsonObj = JsonConvert.SerializeObject(data);
                return new OkObjectResult(jsonObj);
            }
            else
            {
                var jsonObj = JsonConvert.SerializeObject(data.result);
                return new BadRequestObjectResult(jsonObj);
            }
        }
        //Role
        [HttpGet, Route("api/1.1/getUser")]
        public IActionResult getUserByUserRole([FromQuery] string username)
        {
            ConnectingUser appUser = _appState.GetConnectingUser(Request);
            dynamic data = _userManager.getUserProfileRole(appUser,username);
            if (data.status == "ok")
            {
                var jsonObj = JsonConvert.SerializeObject(data);
                return new OkObjectResult(jsonObj);
            }
            else
            {
                var jsonObj = JsonConvert.SerializeObject(data.result);
                return new BadRequestObjectResult(jsonObj);
            }
        }
        [HttpGet, Route("api/1.1/getUserRightList")]
        public IActionResult getuserRightListRole([FromQuery] string username = "")
        {
            ConnectingUser appUser = _appState.GetConnectingUser(Request);
            var rsp = _userManager.getUserRightListRole(appUser,username);
            if (rsp.status == "ok")
            {
                // Uses the same Newtonsoft serializer as the other actions, written here with its
                // full namespace.
                string jsonObj = Newtonsoft.Json.JsonConvert.SerializeObject(rsp);
                return new OkObjectResult(jsonObj);
            }
            else
            {
                string jsonObj = Newtonsoft.Json.JsonConvert.SerializeObject(rsp.result);
                return new BadRequestObjectResult(jsonObj);
            }
        }
    }
}
