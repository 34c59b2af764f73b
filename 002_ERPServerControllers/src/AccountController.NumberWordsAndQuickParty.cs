/*
 * Two authorized API endpoints identify the calling user from the request, pass the work to
 * _divCon, and return its FunctionResponse as a JSON string. A status of "ok" gives a 200 with the
 * whole response, and any other status gives a 400 with only response.result.
 */
using ERPServer.DataAccess;
using ERPServer.Models;
using ERPServer.Options;
using ImsPosLibraryCore.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using PDFCreator;
using System.Data.SqlClient;

namespace ERPServer.Controllers
{
    public partial class AccountController : Controller
    {
        /// <summary>
        /// The dynamic body goes through unchanged, and exceptions are not caught here, unlike in
        /// the party-group endpoint.
        /// </summary>
        [Authorize]
        [HttpPost]
        [Route("api/getNumberToWords")]
        public async Task<IActionResult> getNumberToWords([FromBody] dynamic param)
        {
            var user = _appState.GetConnectingUser(Request);
            var response = await _divCon.getNumberToWords(user, param);
            if (response.status == "ok")
            {
                // Uses the shared _serializerSettings, while the party-group endpoint serializes
                // with Newtonsoft's defaults.
                var obj = JsonConvert.SerializeObject(response, _serializerSettings);
                return new OkObjectResult(obj);
            }
            else
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(response.result));
            }

        }

        [HttpGet]
        [Authorize]
        [Route("api/getPartyGroupForQuickPartyMaster")]
        public async Task<IActionResult> getPartyGroupForQuickPartyMaster()
        {
            var response = new FunctionResponse() { status = "error", result = "empty parameter" };

            try
            {
                var user = _appState.GetConnectingUser(Request);
                response = await _divCon.getPartyGroupForQuickPartyMaster(user);
                if (response.status == "ok")
                {
                    return new OkObjectResult(JsonConvert.SerializeObject(response));
                }
                else
                {
                    return new BadRequestObjectResult(JsonConvert.SerializeObject(response.result));
                }
            }
            catch (Exception ex)
            {
                // Any exception from the user lookup or the data call becomes a 400 that carries
                // only its message.
                return new BadRequestObjectResult(JsonConvert.SerializeObject(ex.Message));
            }




        }



    }
}
