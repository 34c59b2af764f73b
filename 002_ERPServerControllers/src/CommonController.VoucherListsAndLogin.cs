/*
 * Exposes authorized endpoints that list opening data, ordered vouchers and voucher types, and
 * check whether a login is still valid. Each action first resolves a ConnectingUser from the
 * request through _appState, then hands it to a _commonDal method. A FunctionResponse whose status
 * is "ok" becomes a 200 response, and anything else becomes a 400 carrying the JSON-serialized
 * result.
 */
using ERPServer.DataAccess;
using ImsPosLibraryCore.DataAccessLayer;
using ImsPosLibraryCore.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Threading.Tasks;

namespace ERPServer.Controllers
{
    public partial class CommonController : Controller
    {
        /// <summary>
        /// Unlike the other actions, success returns the whole response serialized with
        /// _serializerSettings as a string, not just its result.
        /// </summary>
        [Route("api/getLoadOpening")]
        [Authorize]
        [HttpPost]
        public async Task<IActionResult> getLoadOpeningVoucherAsync()
        {
            try
            {
                ConnectingUser connectingUser = _appState.GetConnectingUser(Request);
                // The placeholder error response is replaced at once by the data-access result;
                // being dynamic, its status check is resolved at runtime.
                dynamic dResponse = new FunctionResponse() { status = "error", result = "invalid mode" };
                dynamic functionResponse = await _commonDal.loadOpeingDataAsync(connectingUser);
                dResponse = functionResponse;
                if (dResponse.status == "ok")
                {
                    var jsonData = JsonConvert.SerializeObject(dResponse, _serializerSettings);
                    return new OkObjectResult(jsonData);
                } else
                {
                    return new BadRequestObjectResult(JsonConvert.SerializeObject(dResponse.result));
                }
            }
            catch (Exception err)
            {
                // Any exception thrown while loading becomes a 400 with only the exception
                // message.
                return new BadRequestObjectResult(JsonConvert.SerializeObject(err.Message));
            }
        }

        [Route("api/getTrnMainOrderedList/{prefix}")]
        [Authorize]
        [HttpGet]
        public async Task<IActionResult> getTrnMainOrderedList(string prefix)
        {
            ConnectingUser connectingUser = _appState.GetConnectingUser(Request);

            FunctionResponse dResponse = new FunctionResponse() { status = "error", result = "invalid mode" };
            // An unrecognised prefix maps to NONE, which skips the query and falls through to the
            // 400 with "invalid mode".
            VoucherTypeEnum vTypeCode = GlobalClass.GetVoucherType(prefix);
            if (vTypeCode != VoucherTypeEnum.NONE)
            {
                // Reads all columns of RMD_TRNMAIN, filtered by the voucher type derived from the
                // prefix.
                dResponse = await _commonDal.getItemList(connectingUser, "RMD_TRNMAIN","*", new VoucherTypeClass() { VoucherType = vTypeCode });
                var jsonData = JsonConvert.SerializeObject(dResponse);
                if (dResponse.status == "ok")
                {
                    return new OkObjectResult(dResponse.result);
                }
            }
            return new BadRequestObjectResult(JsonConvert.SerializeObject(dResponse.result));
        }

        [Route("api/getVoucherTypeList")]
        [Authorize]
        [HttpPost]
        public IActionResult getVoucherTypeList([FromBody] dynamic vType)
        {
            ConnectingUser connectingUser = _appState.GetConnectingUser(Request);
            FunctionResponse dResponse = new FunctionResponse() { status = "error", result = "invalid mode" };

            int vTypeCode;
            if (vType != null)
            {
                // The body's voucherType member is converted to int at runtime.
                vTypeCode = vType.voucherType;
            }
            else
            {
                // A missing body is rejected before any data-access call.
                return new BadRequestObjectResult(JsonConvert.SerializeObject("Invalid body"));
            }

            dResponse = _commonDal.getVTypeList(connectingUser, vTypeCode);
            var jsonData = JsonConvert.SerializeObject(dResponse);

            if (dResponse.status == "ok")
            {
                return new OkObjectResult(dResponse.result);
            }
            return new BadRequestObjectResult(JsonConvert.SerializeObject(dResponse.result));
        }

        [Route("api/checkLogin")]
        [Authorize]
        [HttpGet]
        [AllowAnonymous]
        public IActionResult checkLogin()
        {
            ConnectingUser connectingUser = _appState.GetConnectingUser(Request);
            bool result = _commonDal.checkLoginValid(connectingUser);
            if (result == true)
            {
                // Success returns a FunctionResponse object, while failure returns the serialized
                // string "invalid".
                return new OkObjectResult(new FunctionResponse() { status = "ok", result = "valid" });
            }
            return new BadRequestObjectResult(JsonConvert.SerializeObject("invalid"));
        }
    }
}
