/*
 * Exposes two authorized GET endpoints. Each resolves the calling user from the request, passes it
 * to a data-access call, and serializes the outcome with Newtonsoft.Json. On the "ok" status the
 * whole response object is returned as 200. Otherwise only its result goes back as 400, as does
 * the message of any exception.
 */
using ERPServer.DataAccess;
using ERPServer.Options;
using ERPServer.Models;
using ImsPosLibraryCore.Models;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Authorization;
using System;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace ERPServer.Controllers
{
    public partial class AccountController : Controller
    {
        [HttpGet]
        [Authorize]
        [Route("api/getGeoList")]
        public async Task<IActionResult> getGeoList()
        {
            // This default error response is overwritten by the awaited call before any branch
            // reads it.
            dynamic funcRes = new FunctionResponse
                {
                    status = "error",
                    result = "empty parameter"
                };
            try
            {
                ConnectingUser connectingUser = this._appState.GetConnectingUser(this.Request);
                funcRes = await _divCon.getGeoList(connectingUser);

                // funcRes is dynamic, so this status check binds at runtime and needs the exact
                // string "ok".
                if (funcRes.status == "ok"){
                    return new OkObjectResult(JsonConvert.SerializeObject(funcRes));
                }else{
                    // On failure only the result payload is serialized, not the status.
                    return new BadRequestObjectResult(JsonConvert.SerializeObject(funcRes.result));
                }

            }
            catch (Exception e)
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(e.Message));
            }
        }

        [HttpGet]
        [Authorize]
        [Route("api/getAreaDetail")]
        public async Task<IActionResult> getAreaDetail()
        {
            dynamic funcRes = new FunctionResponse
            {
                status = "error",
                result = "empty parameter"
            };
            try
            {
                ConnectingUser connectingUser = this._appState.GetConnectingUser(this.Request);
                funcRes = await _divCon.getAreaDetail(connectingUser);

                // Branches exactly as getGeoList does.
                if (funcRes.status == "ok")
                {
                    return new OkObjectResult(JsonConvert.SerializeObject(funcRes));
                }
                else
                {
                    return new BadRequestObjectResult(JsonConvert.SerializeObject(funcRes.result));
                }

            }
            catch (Exception e)
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(e.Message));
            }
        }
    }
}
