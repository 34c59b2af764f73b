/*
 * Exposes member-scheme endpoints over HTTP. Each action reads the calling user from the request
 * through the shared AppState and passes that user, plus any request body, to MemberSchemeDal. The
 * FunctionResponse that comes back is turned into a JSON string: a status of exactly "ok" gives a
 * 200 response, and any other status gives a 400.
 */
using ERPServer.DataAccess;
using ERPServer.Options;
using ImsPosLibraryCore.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;

namespace ERPServer.Controllers
{
    public class MemberSchemeController : Controller
    {
        private MemberSchemeDal _divCon;

        JsonSerializerSettings _serializerSettings;

        AppState _appState
        {
            get;
        }

        public MemberSchemeController(MemberSchemeDal divCon, AppState appState)
        {
            _divCon = divCon;
            _appState = appState;
            // These indented-output settings are created once and reused by every action, but not
            // by every error path.
            _serializerSettings = new JsonSerializerSettings
            {
                Formatting = Formatting.Indented
            };
        }

        [HttpGet]
        [AllowAnonymous]
        [Route("api/getMemberSchemeList")]
        public async Task<IActionResult> getMemberSchemeList()
        {
            ConnectingUser user = _appState.GetConnectingUser(this.Request);

            ImsPosLibraryCore.Models.FunctionResponse response = await _divCon.getMemberSchemeList(user);

            // Any status other than exactly "ok", including a different casing, falls through to
            // the 400 response.
            if (response.status == "ok")
            {

                // Only the result payload is sent here, while the two POST actions return the
                // whole response object on success.
                var result = JsonConvert.SerializeObject(response.result, _serializerSettings);

                return new OkObjectResult(result);
            }
            return new BadRequestObjectResult(JsonConvert.SerializeObject(response.result, _serializerSettings));
        }

        [Authorize]
        [HttpPost]
        [Route("api/saveMemberScheme")]
        public async Task<IActionResult> saveMemberScheme([FromBody] object param)
        {
            ConnectingUser user = _appState.GetConnectingUser(this.Request);

            ImsPosLibraryCore.Models.FunctionResponse response = await _divCon.saveMemberScheme(user, param);

            if (response.status == "ok")
            {

                var result = JsonConvert.SerializeObject(response, _serializerSettings);

                return new OkObjectResult(result);
            }
            // No serializer settings are passed here, so this error body is not indented.
            return new BadRequestObjectResult(JsonConvert.SerializeObject(response.result));
        }

        [Authorize]
        [HttpPost]
        [Route("api/getMemberScheme")]
        public async Task<IActionResult> getDivision([FromBody] object queryObj)
        {
            // Only this action catches exceptions. It returns the exception message as a 400
            // response instead of letting the exception propagate.
            try
            {
                ConnectingUser user = _appState.GetConnectingUser(this.Request);

                ImsPosLibraryCore.Models.FunctionResponse response = await _divCon.getMemberScheme(user, queryObj);

                if (response.status == "ok")
                {

                    var result = JsonConvert.SerializeObject(response, _serializerSettings);

                    return new OkObjectResult(result);
                }
                return new BadRequestObjectResult(JsonConvert.SerializeObject(response.result));
            }
            catch (Exception fail)
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(fail.Message));
            }
        }
    }
}
