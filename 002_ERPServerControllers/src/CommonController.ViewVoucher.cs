/*
 * Looks up a voucher for the calling user by passing the request body to the data layer and
 * turning its reply into an HTTP result. An "ok" status returns the whole response serialized with
 * the controller's settings. Any other status returns only its result as a bad request.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using System;
using ERPServer.DataAccess;
using ERPServer.Models;
using ImsPosLibraryCore.Models;
using System.Net.Http;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Task = System.Threading.Tasks.Task;


namespace ERPServer.Controllers
{
    public partial class CommonController : Controller
    {
        public async Task<IActionResult> ViewVoucherAsync(dynamic VoucherObj)
        {
            try
            {
                // This runs inside the try, so a failure here is also caught and reported as a bad
                // request.
                ConnectingUser connectingUser = _appState.GetConnectingUser(Request);
                FunctionResponse functionResponse = new FunctionResponse
                {
                    status = "error",
                    result = "invalid mode"
                };

                // Ensure VoucherObj is not null
                if (VoucherObj == null)
                {
                    return BadRequest(JsonConvert.SerializeObject("Invalid voucher"));
                }


                var fnResponse = await _commonDal.viewVoucherAsync(connectingUser, VoucherObj);

                if (fnResponse.status == "ok")
                {
                    return Ok(JsonConvert.SerializeObject(fnResponse, _serializerSettings));
                }

                // Only the result text is sent here, without the status field.
                return BadRequest(JsonConvert.SerializeObject(fnResponse.result));
            }
            catch (Exception ex)
            {
                // Any exception, including one from the data layer, becomes a 400 carrying just
                // its message.
                return BadRequest(JsonConvert.SerializeObject(ex.Message));
            }
        }

    }
}
