/*
 * Exposes two authorized GET endpoints that return account items and all primary groups. Each
 * resolves the connecting user from the request, passes it to a data-access call, and turns the
 * returned status into a response: on "ok" the whole response object is serialized to JSON,
 * otherwise only its result is, as a 400. Exceptions are also reported as 400 with their message.
 */
using ERPServer.DataAccess;
using ERPServer.Options;
using ImsPosLibraryCore.Options;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Threading.Tasks;
using ImsPosLibraryCore;
using IPL = ImsPosLibraryCore;
using ImsPosLibraryCore.Models;
using ERPServer.Models;


namespace ERPServer.Controllers
{
    public partial class AccountController : Controller
    {
        [HttpGet]
        [Authorize]
        [Route("api/getAllAccountItem")]
        public async Task<IActionResult> getAccountItem()
        {
            dynamic response = new FunctionResponse()
            {
                status = "error",
                result = "empty parameter"
            };
            try
            {
                // The connecting user is the only input handed to the data-access call, so what
                // comes back depends on who sends the request.
                ConnectingUser connectingUser = _appState.GetConnectingUser(Request);

                response = await _divCon.getAccountItems(connectingUser);
                // Because response is dynamic, status and result are looked up at runtime on
                // whatever object the data-access call returns.
                if (response.status == "ok")
                {
                    return new OkObjectResult(JsonConvert.SerializeObject(response));
                }
                else
                {
                    return new BadRequestObjectResult(JsonConvert.SerializeObject(response.result));
                }
                
            }
            catch(Exception ex)
            {
                // Any exception, whether from resolving the user or from the data call, becomes a
                // 400 whose body is the message serialized as a JSON string.
                return BadRequest(JsonConvert.SerializeObject(ex.Message));
            }
        }


        [HttpGet]
        [Authorize]
        [Route("api/AllPrimaryGroup")]
        public async Task<IActionResult> AllPrimaryGroup()
        {
            dynamic response = new FunctionResponse()
            {
                status = "error",
                result = "empty parameter"
            };
            try
            {
                ConnectingUser connectingUser = _appState.GetConnectingUser(Request);

                // This follows the same pattern as the account-item endpoint, calling the
                // primary-group query instead.
                response = await _divCon.getALLPrimaryGrp(connectingUser);
                if (response.status == "ok")
                {
                    return new OkObjectResult(JsonConvert.SerializeObject(response));
                }
                else
                {
                    // On failure only the result is returned, not the status field that the
                    // success path includes.
                    return new BadRequestObjectResult(JsonConvert.SerializeObject(response.result));
                }

            }
            catch (Exception ex)
            {
                return BadRequest(JsonConvert.SerializeObject(ex.Message));
            }
        }

    }
}
