/*
 * Exposes authorized HTTP endpoints for reverse-delivery quantities, vouchers to reverse, sales
 * import, item stock, barcode checks, branch transfer-out sync and transaction modes. Every action
 * first resolves the caller from the request through _appState.GetConnectingUser, then hands that
 * user and the request data to _commonDal, which does the work and returns a response. Actions
 * follow two styles: some map a status of "ok" to 200 and anything else to 400 carrying the
 * serialized result, while the try/catch actions always answer 200 and turn exceptions into a
 * FunctionResponse with status "error".
 */
using ERPServer.DataAccess;
using ERPServer.Models;
using ERPServer.Options;
using Hangfire;
using ImsPosLibraryCore.BusinessModels;
using ImsPosLibraryCore.DataAccessLayer;
using ImsPosLibraryCore.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.StaticFiles;
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;

namespace ERPServer.Controllers
{
    public partial class CommonController : Controller
    {
        [Route("api/getTotalQtyWithReverseDelivery")]
        [Authorize]
        [HttpPost]
        public IActionResult getTotalQtyWithReverseDelivery([FromBody] dynamic obj)
        {
            ConnectingUser cu = _appState.GetConnectingUser(Request);
            // Because obj is dynamic, this call is bound at runtime, so response is dynamic too
            // and its status field is only checked when the comparison below runs.
            var response = _commonDal.getTotalQtyWithReverseDelivery(cu, obj);
            if(response.status == "ok")
            {
                // On success the whole response object goes back, status included, whereas failure
                // returns only the serialized result as a string.
                return Ok(response);
            }
            else
            {
                return BadRequest(JsonConvert.SerializeObject(response.result));
            }
        }
        [Route("api/getVoucherForReverse")]
        [Authorize]
        [HttpPost]
        public async Task<IActionResult> getVoucherForReverseAsync([FromBody] dynamic VoucherObj)
        {
            ConnectingUser cu = _appState.GetConnectingUser(Request);
            // VoucherObj is passed through untouched as a dynamic body, so the data layer alone
            // decides which fields it reads; the ok/error mapping matches the endpoint above.
            var response = _commonDal.getVoucherForReverseAsync(cu,VoucherObj);
            if(response.status == "ok")
            {
                return Ok(response);
            }
            else
            {
                return BadRequest(JsonConvert.SerializeObject(response.result));
            }
        }

        [Route("api/importSales")]
        [Authorize]
        [HttpPost]
        public IActionResult importSales([FromBody] dynamic data)
        {
            ConnectingUser user = _appState.GetConnectingUser(Request);

            dynamic response = new FunctionResponse { status = "error", result = "invalid mode" };

            response = _commonDal.importSales(user);
            if (response.status == "ok")
            {
                // Unlike the reverse-delivery endpoints, success sends only the result, serialized
                // with _serializerSettings into a JSON string instead of the response envelope.
                return Ok(JsonConvert.SerializeObject(response.result, _serializerSettings));
            }
            else
            {
                return BadRequest(JsonConvert.SerializeObject(response.result));

            }
        }

        [HttpGet]
        [Authorize]
        [Route("api/getitemstock/{mcode}")]
        public IActionResult getitemlistwithstock(string mcode)
        {
            try
            {
                ConnectingUser connect = _appState.GetConnectingUser(Request);

                // mcode is taken from the route path segment, so a request without it does not
                // match this route.
                var data = _commonDal.getitemstock(connect, mcode);

                return Ok(data);
            }
            catch (Exception ex)
            {
                // Exceptions still produce HTTP 200, so clients must read the status field rather
                // than the status code to detect failure.
                return Ok(new FunctionResponse { status = "error", result = ex.Message });
            }

        }


        [HttpGet]
        [Authorize]
        [Route("api/checkDuplicateBarCodeDetail")]
        public async Task<IActionResult> CheckDuplicateBarCodeDetail([FromQuery] string barCode, [FromQuery] string warehouse)
        {
            try
            {
                ConnectingUser connect = _appState.GetConnectingUser(Request);

                // barCode and warehouse come from the query string; if either is absent it binds
                // as null and is passed on as is.
                FunctionResponse response = await _commonDal.checkBarCode(connect, barCode, warehouse);
                return Ok(response);
            }
            catch (Exception ex)
            {
                return Ok(new FunctionResponse { status = "error", result = ex.Message });
            }

        }
        [HttpGet]
        [Authorize]
        [Route("api/checkBarCodeTransaction/{barCode}")]
        public async Task<IActionResult> CheckBarCodeTransaction(string barCode)
        {
            try
            {
                ConnectingUser connect = _appState.GetConnectingUser(Request);

                FunctionResponse response = await _commonDal.checkBarCodeTransaction(connect, barCode);
                return Ok(response);
            }
            catch (Exception ex)
            {
                return Ok(new FunctionResponse { status = "error", result = ex.Message });
            }

        }


        [HttpPost]
        [Authorize]
        [Route("api/checkBarcodeForSalesReturn")]
        public async Task<IActionResult> checkBarcodeForSalesReturn([FromBody] dynamic Obj)
        {
            try
            {
                // The fields are read by name from the dynamic body, exactly as barCode and
                // Refbill; a failed conversion here throws and is returned by the catch as an
                // error response with status 200.
                string barCode = Obj.barCode;
                string existingBill = Obj.Refbill;
                ConnectingUser connect = _appState.GetConnectingUser(Request);
                FunctionResponse response = await _commonDal.checkBarcodeForSalesReturn(connect, barCode, existingBill);
                return Ok(response);
            }
            catch (Exception ex)
            {
                return Ok(new FunctionResponse { status = "error", result = ex.Message });
            }

        }


        [HttpPost]
        [Authorize]
        [Route("api/syncBranchTransferout")]
        public async Task<IActionResult> syncBranchTransferOut([FromBody]FunctionRequest<sync> syncObj)
        {
            ConnectingUser user = _appState.GetConnectingUser(Request);

            FunctionResponse response = new FunctionResponse { status = "error", result = "invalid sync object" };

            // The typed FunctionRequest<sync> body is passed whole to the data layer, and the
            // result is mapped like importSales: ok gives the serialized result, anything else
            // gives 400.
            response = await _commonDal.syncBranchTransferOut(user, syncObj);


            if (response.status == "ok")
            {
                return Ok(JsonConvert.SerializeObject(response.result, _serializerSettings));
            }
            else
            {
                return BadRequest(JsonConvert.SerializeObject(response.result));

            }

        }

        [HttpGet]
        [Authorize]
        [Route("api/gettransactionmodes")]
        public IActionResult gettransactionmodes()
        {
            try
            {
                ConnectingUser connect = _appState.GetConnectingUser(Request);

                var data = _commonDal.gettransactionmodes(connect);

                return Ok(data);
            }
            catch (Exception ex)
            {
                // The fixed prefix is added to the exception text so the client can tell the
                // failure came from this endpoint.
                return Ok(new FunctionResponse { status = "error", result = "Error on controller on getting transactionmode.Error details:" + ex.Message });
            }
        }
    }
}
