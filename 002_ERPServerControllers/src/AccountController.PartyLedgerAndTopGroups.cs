/*
 * Serves two authorized GET endpoints that pass party-group and party-ledger queries to _divCon
 * and turn its response into an HTTP result. Each first resolves the calling user from the request
 * through _appState. A status of "ok" returns the whole response serialized to JSON with 200; any
 * other status returns only its result member with 400.
 */
using ERPServer.Models;
using ERPServer.Utilities;
using ERPServer.DataAccess;
using ERPServer.Options;
using System.Security.Claims;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using ImsPosLibraryCore.Models;
using Microsoft.AspNetCore.Hosting;

using System;
using System.Threading.Tasks;

using Microsoft.Extensions.Options;
using Microsoft.Extensions.Configuration;

using Microsoft.AspNetCore.SignalR;
using ERPServer.Hubs;
using Microsoft.AspNetCore.Authorization;
using ERPServer.Utilities.siteInfo;
using Microsoft.IdentityModel.Tokens;
using System.IdentityModel.Tokens.Jwt;
using Newtonsoft.Json;
namespace ERPServer.Controllers
{
    public partial class AccountController : Controller
    {
        [HttpGet]
        [Authorize]
        [Route("api/getTopPartyGroups")]
        public async Task<IActionResult> getTopPartyGroups()
        {
            // Typed dynamic so the status and result members of whatever the awaited call returns
            // are read at runtime.
            dynamic result = new FunctionResponse { status = "error", result = "empty parameter" };
            try
            {
                ConnectingUser connectingUser = _appState.GetConnectingUser(Request);
                result = await _divCon.getTopPartyGroups(connectingUser);
                // Success sends the full response object but failure only its result member, so
                // clients get different JSON shapes for the two cases.
                return result.status == "ok" ? new OkObjectResult(JsonConvert.SerializeObject(result)) : new BadRequestObjectResult(JsonConvert.SerializeObject(result.result));
            }
            catch (Exception e)
            {
                // Any exception, including one from resolving the user, ends as 400 carrying only
                // the message text.
                return new BadRequestObjectResult(JsonConvert.SerializeObject(e.Message));
            }
        }
        [HttpGet]
        [Authorize]
        [Route("api/getPartyLedger")]
        public async Task<IActionResult> GetPartyLedger(string ptype)
        {
            dynamic result = new FunctionResponse { status = "error", result = "empty parameter" };
            // Checked before any lookup, so a null or empty ptype returns the default "empty
            // parameter" payload with 400 without calling _divCon.
            if (string.IsNullOrEmpty(ptype))
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(result.result));
            }
            try
            {
                ConnectingUser connectingUser = _appState.GetConnectingUser(Request);
                result =await _divCon.getChildren(connectingUser,ptype);
                return result.status == "ok" ? new OkObjectResult(JsonConvert.SerializeObject(result)) : new BadRequestObjectResult(JsonConvert.SerializeObject(result.result));
            }
            catch (Exception e)
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(e.Message));
            }
        }


    }
}
