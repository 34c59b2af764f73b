/*
 * Exposes a POST endpoint that passes the request body and the calling user to the data layer,
 * then maps its status to a 200 or 400 JSON reply.
 */
using System;
using System.Threading.Tasks;
using ERPServer.DataAccess;
using ImsPosLibraryCore.Models;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;

namespace ERPServer.Controllers
{
    public partial class CommonController : Controller
    {
        [HttpPost]
        public async Task<IActionResult> ViewVoucherAsync_BCode_PiWise([FromBody] dynamic VoucherObj)
        {
            try
            {
                // The user is resolved before the body check, so this runs even when the body is
                // null.
                ConnectingUser connectingUser = _appState.GetConnectingUser(Request);

                dynamic response = new FunctionResponse { status = "error", result = "invalid mode" };
                if (VoucherObj == null)
                {
                    return new BadRequestObjectResult(JsonConvert.SerializeObject("Invalid voucher"));
                }
                var result1 = await _commonDal.viewVoucherAsync_BCode_PiWise(connectingUser, VoucherObj);

                response = result1;

                // Only the exact string "ok" counts as success; any other status returns just the
                // result field, not the whole object.
                if (response.status == "ok")
                {
                    var serializedSettings = JsonConvert.SerializeObject(response, _serializerSettings);
                    return new OkObjectResult(serializedSettings);
                }
                else
                {
                    return new BadRequestObjectResult(JsonConvert.SerializeObject(response.result));
                }
            }
            catch (Exception ee)
            {
                // Any exception, including one from the data call, becomes a 400 carrying only its
                // message.
                return new BadRequestObjectResult(JsonConvert.SerializeObject(ee.Message));
            }
        }
    }
}
