/*
 * Exposes authorized endpoints that resolve the calling user from the request, pass it to
 * _commonDal, and map a status of "ok" to 200 and anything else to 400. They differ in what they
 * put in the body: the batch list sends result pre-serialized with _serializerSettings, the
 * reversal sends the whole response pre-serialized, and the two expiry lists hand the
 * FunctionResponse object to MVC's output formatter.
 */
using System;
using System.Threading.Tasks;
using ERPServer.DataAccess;
using ERPServer.Options;
using ImsPosLibraryCore.Core;
using ImsPosLibraryCore.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
namespace ERPServer.Controllers
{
    public partial class CommonController : Controller
    {
        /// <summary>
        /// This action has no try/catch, so an exception from GetConnectingUser or the DAL leaves
        /// it instead of becoming a 400. Both branches send only response.result, serialized with
        /// _serializerSettings, so the body is JSON text.
        /// </summary>
        [HttpGet, Authorize, Route("api/getBatchListinStockVariance")]
        public async Task<IActionResult> getBatchListinStockVariance()
        {
            var ConnectingUser = _appState.GetConnectingUser(Request);
            dynamic response = await _commonDal.getBatchListinStockVarianceAsync(ConnectingUser);
            if (response.status == "ok")
            {
                var result = JsonConvert.SerializeObject(response.result, _serializerSettings);
                return new OkObjectResult(result);
            }
            else
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(response.result, _serializerSettings));
            }
        }
        /// <summary>
        /// The body must carry a barcode property, and that value alone identifies what the DAL
        /// reverses. On success the whole response, status included, is serialized rather than just
        /// result.
        /// </summary>
        [Route("api/ReverseProformaInvoice"), Authorize, HttpPost]

        public async Task<IActionResult> ReverseProformaInvoice([FromBody] dynamic VoucherObj)
        {
            try
            {
                var ConnectingUser = _appState.GetConnectingUser(Request);
                dynamic response = new FunctionResponse { status = "error", result = "invalid mode" };
                // A missing body is rejected with 400 before any DAL call.
                if (VoucherObj == null) return new BadRequestObjectResult(JsonConvert.SerializeObject("Invalid voucher"));
                // A failure converting barcode from the dynamic body, like any DAL exception,
                // reaches the catch below and returns 400 with the exception message.
                string barcode = VoucherObj.barcode;
                response = await _commonDal.ReverseProformaInvoice(ConnectingUser, barcode);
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
            catch (Exception ex)
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(ex.Message));
            }
        }
        /// <summary>
        /// On success the FunctionResponse object is returned as is, and the formatter serializes
        /// it. On failure only result is serialized, without _serializerSettings.
        /// </summary>
        [Route("api/getTommorowExpirePerforma"), Authorize, HttpGet]
        public async Task<IActionResult> getTommorowExpirePerforma()
        {
            try
            {
                var ConnectingUser = _appState.GetConnectingUser(Request);
                FunctionResponse response = await _commonDal.getTommorowExpirePerforma(ConnectingUser);
                if (response.status == "ok")
                {
                    return new OkObjectResult(response);
                }
                else
                {
                    return new BadRequestObjectResult(JsonConvert.SerializeObject(response.result));
                }
            }
            catch (Exception ex)
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(ex.Message));
            }
        }

        /// <summary>
        /// Clients call the route getTodayExpirePerforma, not the method name. The response
        /// handling is the same as for the tomorrow list above.
        /// </summary>
        [Route("api/getTodayExpirePerforma"), Authorize, HttpGet]
        public async Task<IActionResult> getTodayExpiredPerformaInvoice()
        {
            try
            {
                var ConnectingUser = _appState.GetConnectingUser(Request);
                FunctionResponse response = await _commonDal.getTodayExpirePerforma(ConnectingUser);
                if (response.status == "ok")
                {
                    return new OkObjectResult(response);
                }
                else
                {
                    return new BadRequestObjectResult(JsonConvert.SerializeObject(response.result));
                }
            }
            catch (Exception ex)
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(ex.Message));
            }
        }
    }
}
