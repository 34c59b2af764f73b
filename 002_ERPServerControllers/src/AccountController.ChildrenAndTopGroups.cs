/*
 * Exposes two authorized GET endpoints, one for the children of an account id and one for top
 * groups. Each resolves the calling user from the request, passes it to _divCon, and maps the
 * returned FunctionResponse to HTTP. An "ok" status gives 200 with the whole response serialized,
 * while any other outcome gives 400.
 */
using System;
using System.Threading.Tasks;
using ERPServer.Models;
using ImsPosLibraryCore.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;

namespace ERPServer.Controllers
{
    public partial class AccountController : Controller
    {
#nullable disable
        [HttpGet]
        [Authorize]
        [Route("api/getChildren")]
        public async Task<IActionResult> GetChildren(string acid)
        {
            var res = new FunctionResponse() { status = "error", result = "empty parameter" };
            // A null or empty acid returns 400 with "empty parameter" before the user lookup or
            // any _divCon call.
            if (string.IsNullOrEmpty(acid))
            {
                return BadRequest(JsonConvert.SerializeObject(res.result));
            }
            try
            {
                var connectingUser = _appState.GetConnectingUser(Request);
                var response = await _divCon.getChildren(connectingUser, acid);
                res = response;
                // Success serializes the whole response object, but the failure branch serializes
                // only its result, so clients see two different body shapes.
                if (res.status == "ok")
                {
                    return Ok(JsonConvert.SerializeObject(res));
                }
                else
                {
                    return BadRequest(JsonConvert.SerializeObject(res.result));
                }
            }
            catch (Exception ex)
            {
                // Exceptions from the user lookup or the _divCon call become 400 responses
                // carrying only the exception message.
                return BadRequest(JsonConvert.SerializeObject(ex.Message));
            }
        }

        [HttpGet]
        [Authorize]
        [Route("api/getTopGroups")]
        public async Task<IActionResult> GetTopGroups()
        {
            var res = new FunctionResponse() { status = "error", result = "empty parameter" };
            try
            {
                var connectingUser = _appState.GetConnectingUser(Request);
                var response = await _divCon.getTopGroups(connectingUser);
                res = response;
                if (res.status == "ok")
                {
                    return Ok(JsonConvert.SerializeObject(res));
                }
                else
                {
                    return BadRequest(JsonConvert.SerializeObject(res.result));
                }
            }
            catch (Exception ex)
            {
                return BadRequest(JsonConvert.SerializeObject(ex.Message));
            }
        }
    }
}
