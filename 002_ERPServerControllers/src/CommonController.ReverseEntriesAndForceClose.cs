/*
 * Serves five authorized HTTP endpoints for reverse entries, previous-year opening checks, reverse
 * invoices, sales-return barcode pricing and force-closed vouchers. Each action gets the
 * connecting user from the request through `_appState` and passes it, with the request values, to
 * the matching `_commonDal` method. A `status` of "ok" maps to a 200 response and anything else to
 * a 400. The actions differ in whether the body is a JSON string or an object, and in whether it
 * carries the whole response envelope or only its `result`.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.StaticFiles;
using Newtonsoft.Json;
using Microsoft.Extensions.Configuration;
using System;
using ImsPosLibraryCore.Models;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using ERPServer.Models;
using ERPServer.Options;
using System.Net;
using ERPServer.Models.Dto;
using ERPServer.DataAccess;

namespace ERPServer.Controllers
{
    public partial class CommonController : Controller
    {
        /// <summary>
        /// Paging, sort and filter values go to the data layer unchanged. There is no try/catch, so
        /// exceptions leave this action unhandled.
        /// </summary>
        [Microsoft.AspNetCore.Mvc.HttpGet]
        [Microsoft.AspNetCore.Authorization.Authorize]
        [Microsoft.AspNetCore.Mvc.Route("api/getReverseEntryPagedList")]
        public async Task<IActionResult> getReverseEntryPagedList(PagedQueryRequestDto query)
        {
            ConnectingUser connectingUser = _appState.GetConnectingUser(Request);

            var res = await _commonDal.getReverseEntryPagedList(connectingUser, query.currentPage, query.maxResultCount, query.sort, query.filters);
            if (res.status == "ok")
            {
                // Only `res.result` is serialized, not the envelope, so the client gets the
                // payload as a pre-serialized JSON string with no `status` field.
                var result = JsonConvert.SerializeObject(res.result, _serializerSettings);
                return new OkObjectResult(result);
            }

            // A failure also returns only `res.result`, so the client tells success from failure
            // by the HTTP code alone.
            return new BadRequestObjectResult(JsonConvert.SerializeObject(res.result, _serializerSettings));
        }

        [Authorize]
        [HttpGet]
        [Route("api/checkPreviousYrOpening")]
        public async Task<IActionResult> checkPreviousYrOpening([FromQuery] string PhiscalId, [FromQuery] string Division)
        {
            try
            {
                var connectingUser = _appState.GetConnectingUser(Request);
                var response = await _commonDal.checkPreviousYearOpening(connectingUser, PhiscalId, Division);
                if (response.status == "ok")
                {
                    // Here the whole envelope is serialized, so `status` is part of the body.
                    var result = JsonConvert.SerializeObject(response, _serializerSettings);
                    return new OkObjectResult(result);
                }
                // The failure body is serialized with default settings, not `_serializerSettings`.
                return new BadRequestObjectResult(JsonConvert.SerializeObject(response));
            }
            catch (Exception e)
            {
                // Every caught exception, whatever its source, gets a 200 with status "error" and
                // the same message prefix.
                return new OkObjectResult(new FunctionResponse { status = "error", result = "Error on authorization:" + e.Message });

            }
        }

        /// <summary>
        /// Clients call this action through the route path `api/getReverseInvoice`; the method name
        /// is not part of the URL.
        /// </summary>
        [Authorize]
        [HttpGet]
        [Route("api/getReverseInvoice")]
        public async Task<IActionResult> getHOPerformaInvoice([FromQuery] string voucherNo)
        {
            try
            {
                var connectingUser = _appState.GetConnectingUser(Request);
                var res = await _commonDal.getReverseInvoice(connectingUser, voucherNo);
                if (res.status == "ok")
                {
                    // The envelope object is returned unserialized, so the output formatter writes
                    // it, unlike the string bodies of the other actions.
                    return new OkObjectResult(res);
                }
                return new BadRequestObjectResult(JsonConvert.SerializeObject(res.result));
            }
            catch (Exception e)
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(e.Message));
            }
        }

        [HttpPost]
        [Microsoft.AspNetCore.Authorization.Authorize]
        [Microsoft.AspNetCore.Mvc.Route("api/getContactPricing")]
        public async Task<IActionResult> getContactPricing([Microsoft.AspNetCore.Mvc.FromBody] dynamic Obj)
        {
            try
            {
                // The `barCode` and `Refbill` members are read from the dynamic body. A failed
                // cast is caught below and returned as a 200 error.
                var barCode = (string)Obj.barCode;
                var refInvId = (string)Obj.Refbill;

                var connectingUser = _appState.GetConnectingUser(Request);
                var response = await _commonDal.checkBarcodeForSalesReturn(connectingUser, barCode, refInvId);
                // The data-layer response is returned with 200 whatever its `status`.
                return new OkObjectResult(response);
            }
            catch (Exception e)
            {
                return new OkObjectResult(new FunctionResponse { status = "error", result = e.Message });
            }
        }

        [Authorize]
        [HttpPost]
        [Route("api/saveForceClosedVoucher")]
        public async Task<IActionResult> saveForceClosedVoucher([FromBody] ForceCloseDto data)
        {
            try
            {
                // Throwing here sends a missing body through the same catch path, which returns a
                // 200 with status "error".
                if (data == null) { throw new Exception("Request Body is empty"); }
                var connectingUser = _appState.GetConnectingUser(Request);
                var response = await _commonDal.saveForceClosedVoucher(connectingUser, data);
                if (response.status == "ok")
                {
                    var result = JsonConvert.SerializeObject(response, _serializerSettings);
                    return new OkObjectResult(result);
                }
                return new BadRequestObjectResult(JsonConvert.SerializeObject(response));
            }
            catch (Exception e)
            {
                return new OkObjectResult(new FunctionResponse { status = "error", result = "Error on authorization:" + e.Message });

            }
        }

    }

}
