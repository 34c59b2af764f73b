/*
 * Exposes two POST endpoints for branch transfers, and each passes the caller's connecting user,
 * read from the request, to a data-layer call. The transfer-in endpoint returns its data-layer
 * result serialized as JSON, and the transfer-out sync endpoint returns its FunctionResponse
 * object directly.
 */
using ERPServer.DataAccess;
using ImsPosLibraryCore.BusinessModels;
using ImsPosLibraryCore.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using System;
using System.Buffers;
using System.Data.SqlClient;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
namespace ERPServer.Controllers
{
    public partial class CommonController : Controller
    {
       

        [HttpPost("saveSingleVoucherByTransferIn")]
        public async Task<IActionResult> saveSingleVoucherByTransferIn(dynamic VoucherObj)
        {
            try
            {
                ConnectingUser connectingUser = _appState.GetConnectingUser(Request);
                dynamic response = new FunctionResponse { status = "error", result = "invalid mode" };
                // A null body gets a 400 before the data layer is called, though the user lookup
                // above has already run.
                if (VoucherObj == null)
                {
                    return new BadRequestObjectResult(JsonConvert.SerializeObject("Invalid voucher"));
                }

                response = await _commonDal.viewVoucherAsync_BCode_TransferInWise(connectingUser, VoucherObj);

                // Only the exact status "ok" counts as success. Any other status returns 400 with
                // just response.result as a JSON string.
                if (response.status == "ok")
                {
                    var responseJdon = JsonConvert.SerializeObject(response, _serializerSettings);
                    return new OkObjectResult(responseJdon);
                }
                return new BadRequestObjectResult(JsonConvert.SerializeObject(response.result));
            }
            catch (Exception ex)
            {
                // A failure in the user lookup or the data call becomes a 400 carrying only the
                // exception message.
                return new BadRequestObjectResult(JsonConvert.SerializeObject(ex.Message));
            }
        }


        [HttpPost("SyncBranchTransferOut")]
        public async Task<IActionResult> SyncBranchTransferOut(FunctionRequest<sync> syncObj)
        {
            try
            {
                ConnectingUser connectingUser = _appState.GetConnectingUser(Request);
                FunctionResponse response;
                // This data-layer call is synchronous even though the action is async.
                response = _commonDal.SyncBranchTransferOut(connectingUser, syncObj);
                return new OkObjectResult(response);

            }
            catch (Exception ex)
            {
                // Failures still return HTTP 200, so callers must check the status field rather
                // than the status code.
                return new OkObjectResult(new FunctionResponse { status = "error", result = ex.Message });
            }
        }

    }
}
