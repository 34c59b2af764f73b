/*
 * Two authorized endpoints look up the calling user from the request, pass the work to a
 * data-access object, and turn its dynamic status/result response into an HTTP result. A status of
 * "ok" gives a 200 with the whole response serialized; any other status gives a 400 with only the
 * result member serialized. New customer IDs come from one of two generators, chosen by a system
 * setting.
 */
using System;
using System.Threading.Tasks;
using ImsPosLibraryCore.Models;
using ERPServer.Options;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using ERPServer.DataAccess;
using Newtonsoft.Json;

namespace ERPServer.Controllers
{
    public partial class AccountController : Controller
    {
        [Authorize]
        [HttpPost, Route("api/saveAccount")]
        public async Task<IActionResult> saveAccount([FromBody] object param)
        {
            ConnectingUser connectingUser = _appState.GetConnectingUser(Request);

            dynamic response = await _divCon.SaveAccount(connectingUser, param);
            // The response is dynamic, so status is resolved at runtime; this action has no
            // try/catch, so any exception leaves the action unhandled.
            if (response.status == "ok")
            {
                var result = JsonConvert.SerializeObject(response, _serializerSettings);
                return new OkObjectResult(result);
            }
            else
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(response.result));
            }
        }

        [Authorize]
        [HttpGet, Route("api/getNewCustomerId")]
        public async Task<IActionResult> getNewCustomerId(string type)
        {
            dynamic rs = new FunctionResponse() { status = "error", result = "empty parameter" };

            try
            {
                ConnectingUser connectingUser = _appState.GetConnectingUser(Request);

                // Any setting value other than 1 uses the customer-ID generator with the caller's
                // type; exactly 1 uses the number generator with the "PD" prefix.
                if (connectingUser.systemsettings.IsCalnevioDMS != 1)
                {
                    var response = await _divCon.getNewCustomerId(connectingUser, type);
                    rs = response;
                }
                else
                {
                    // In this branch the caller's type is discarded and replaced by a fixed value.
                    type = "111111-1";
                    var response = await _divCon.numberGenerator(connectingUser, "PD", type);
                    rs = response;
                }

                if (rs.status == "ok")
                {
                    // Unlike saveAccount, this serializes without _serializerSettings.
                    return new OkObjectResult(JsonConvert.SerializeObject(rs));
                }
                else
                {
                    return new BadRequestObjectResult(JsonConvert.SerializeObject(rs.result));
                }
            }
            catch (Exception ex)
            {
                // Any exception, including one from the user lookup, becomes a 400 carrying only
                // the serialized message text.
                return new BadRequestObjectResult(JsonConvert.SerializeObject(ex.Message));
            }
        }
    }
}
