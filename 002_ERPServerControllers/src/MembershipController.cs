/*
 * Exposes membership operations as HTTP endpoints. Each handler gets the calling user from the
 * request through AppState, passes that user and any request body to MembershipDal, and checks the
 * returned status. A status of exactly "ok" gives a 200 response; any other status gives a 400. In
 * both cases the body is a string that has already been serialized to JSON. Three handlers also
 * catch exceptions and return the exception message as a 400.
 */
using ERPServer.DataAccess;
using ERPServer.Options;
using ImsPosLibraryCore.BusinessModels;
using ImsPosLibraryCore.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;

namespace ERPServer.Controllers
{
    public class MembershipController : Controller
    {
        /// <summary>
        /// Data-access object that does the actual membership work; every handler here delegates to
        /// it.
        /// </summary>
        private MembershipDal _divCon;
        JsonSerializerSettings _serializerSettings;
        private AppState _appState { get; }

        public MembershipController(MembershipDal divCon, AppState appState)
        {
            _divCon = divCon;
            _appState = appState;
            // Indented formatting is applied to every success body, but only some failure bodies
            // use these settings.
            _serializerSettings = new JsonSerializerSettings()
            {
                Formatting = Formatting.Indented
            };
        }
       

        /// <summary>
        /// Unlike the other endpoints, this one carries AllowAnonymous, so it runs without an
        /// authorized user.
        /// </summary>
        [HttpGet]
        [AllowAnonymous]
        [Route("api/getMembershipList")]
        public async Task<IActionResult> GetMembershipList()
        {
            var connectingUser = _appState.GetConnectingUser(Request);
            var result = await _divCon.getMembershipList(connectingUser);

            if (result.status == "ok")
            {
                // Only the payload in result.result is sent, not the status wrapper; the other
                // success paths send the whole result object.
                var controls = JsonConvert.SerializeObject(result.result, _serializerSettings);
                return new OkObjectResult(controls);
            }

            // This failure path uses the indented settings and sends only result.result.
            return new BadRequestObjectResult(JsonConvert.SerializeObject(result.result, _serializerSettings));
        }

        [HttpPost]
        [Authorize]
        [Route("api/saveMembership")]
        public async Task<IActionResult> saveMembership([FromBody]FunctionRequest<Membership> param)
        {
            var connectingUser = _appState.GetConnectingUser(Request);
            var result = await _divCon.saveMembership(connectingUser, param);

            if (result.status == "ok")
            {
                // The whole result object, status included, is serialized.
                var controls = JsonConvert.SerializeObject(result, _serializerSettings);
                return new OkObjectResult(controls);
            }

            // Here the failure sends the whole result object without the indented settings, unlike
            // the handlers below, which send only result.result. This handler has no try/catch, so
            // an exception from the data layer leaves the method uncaught.
            return new BadRequestObjectResult(JsonConvert.SerializeObject(result));
        }


        /// <summary>
        /// Handles the api/getMembership route; the method name is separate from the route used to
        /// reach it.
        /// </summary>
        [Authorize]
        [HttpPost]
        [Route("api/getMembership")]
        public async Task<IActionResult> getDivision([FromBody]FunctionRequest<Membership> queryObj)
        {
            try
            {
                var connectingUser = _appState.GetConnectingUser(Request);
                var result = await _divCon.getMembership(connectingUser,queryObj);

                if (result.status == "ok")
                {
                    var controls = JsonConvert.SerializeObject(result, _serializerSettings);
                    return new OkObjectResult(controls);
                }

                return new BadRequestObjectResult(JsonConvert.SerializeObject(result.result));
            }
            catch (Exception ex)
            {
                // Any exception becomes a 400 whose body is the message serialized as a JSON
                // string literal, so the client never sees the stack trace.
                return new BadRequestObjectResult(JsonConvert.SerializeObject(ex.Message));
            }
            
        }

        [Authorize]
        [HttpPost]
        [Route("api/getMembershipMaster")]
        public async Task<IActionResult> getMembershipMaster([FromBody] FunctionRequest<Membership> queryObj)
        {
            try
            {
                var connectingUser = _appState.GetConnectingUser(Request);
                // Same request shape as getMembership, but it calls the DAL's master lookup.
                var result = await _divCon.getMembershipMaster(connectingUser, queryObj);

                if (result.status == "ok")
                {
                    var controls = JsonConvert.SerializeObject(result, _serializerSettings);
                    return new OkObjectResult(controls);
                }

                return new BadRequestObjectResult(JsonConvert.SerializeObject(result.result));
            }
            catch (Exception ex)
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(ex.Message));
            }
        }

        [HttpPost]
        [Authorize]
        [Route("api/deleteMembershipMaster")]
        public async Task<IActionResult> deleteMembershipMaster([FromBody] FunctionRequest<Membership> queryObj)
        {
            try
            {
                var connectingUser = _appState.GetConnectingUser(Request);
                // Whether the delete succeeded is decided only by the DAL's status string, and
                // this handler maps it to 200 or 400.
                var result = await _divCon.deleteMembershipMaster(connectingUser, queryObj);

                if (result.status == "ok")
                {
                    var controls = JsonConvert.SerializeObject(result, _serializerSettings);
                    return new OkObjectResult(controls);
                }

                return new BadRequestObjectResult(JsonConvert.SerializeObject(result.result));
            }
            catch (Exception ex)
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(ex.Message));
            }
        }

    }
}
