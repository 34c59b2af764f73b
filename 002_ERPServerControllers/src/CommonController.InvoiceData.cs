/*
 * Returns invoice data for a posted voucher object by resolving the connecting user, passing both
 * to the data layer and mapping its reply to an HTTP result. An "ok" status returns the whole
 * response as JSON. A null body, any other status or an exception returns a 400 with a JSON string
 * message.
 */
using System;
using System.Threading.Tasks;
using ERPServer.DataAccess;
using ERPServer.Models;
using ImsPosLibraryCore.Models;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;

namespace ERPServer.Controllers
{

    public partial class CommonController : Controller
    {
        public async Task<IActionResult> getInvoice([FromBody] dynamic VoucherObj)
        {
            try
            {
                var user = _appState.GetConnectingUser(Request);

                // The data layer's reply replaces this default before anything reads it, so
                // "invalid mode" never reaches the caller.
                dynamic response = new FunctionResponse()
                {
                    status = "error",
                    result = "invalid mode"
                };

              if(VoucherObj == null)
                {
                    return BadRequest(JsonConvert.SerializeObject("Invalid voucher"));
                }
                response = await _commonDal.getInvoiceDataAsync(user, VoucherObj);
                    if (response.status == "ok")
                    {
                        var returnString = JsonConvert.SerializeObject(response, _serializerSettings);
                        return new OkObjectResult((returnString));
                    }
                    else
                    {
                        // Only the result field is sent back here, without the status.
                        return new BadRequestObjectResult(JsonConvert.SerializeObject(response.result));
                    }
            }
            catch (Exception ex)
            {
                // Any exception, including one from resolving the user, becomes a 400 that carries
                // only its message.
                return new BadRequestObjectResult(JsonConvert.SerializeObject(ex.Message));
            }
        }
    }
}
