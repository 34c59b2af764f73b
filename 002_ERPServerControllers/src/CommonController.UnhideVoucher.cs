/*
 * Resolves the calling user from the request and passes the raw JSON body, with that user, to the
 * data layer's getVoucherForReverseAsync. The serialized result is returned as 200 when its status
 * is "ok", otherwise 400.
 */
using ERPServer.DataAccess;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.StaticFiles;
using Microsoft.Extensions.Caching.Memory;
using Newtonsoft.Json;
using ImsPosLibraryCore.Models;
using PDFCreator;
using ImsPosLibraryCore.BusinessModels;
using ERPServer.Models;


namespace ERPServer.Controllers
{
    public partial class CommonController : Controller
    {
        public async Task<IActionResult> UnhideVoucher([FromBody] dynamic VoucherObj)
        {
            ConnectingUser connectingUser = _appState.GetConnectingUser(Request);
            FunctionResponse res = new FunctionResponse() { status = "error", result = "invalid mode" };

            // A missing or null body is rejected here, before the data layer is called.
            if (VoucherObj == null)
            {
                return BadRequest(JsonConvert.SerializeObject("Invalid voucher"));

            }

            dynamic result = await _commonDal.getVoucherForReverseAsync(connectingUser, VoucherObj);

            if (result.status == "ok")
            {
                // The success path serializes the whole result object with the shared serializer
                // settings. The error path below sends only its result member, with default
                // settings.
                string json = JsonConvert.SerializeObject(result, _serializerSettings);
                return Ok(json);
            }
            else
            {
                return BadRequest(JsonConvert.SerializeObject(result.result));
            }
        }
    }
}
