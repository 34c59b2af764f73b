/*
 * Handles a voucher request: it resolves the connecting user from the request, passes both to the
 * common data layer, and turns the returned status into a 200 or a 400 response carrying JSON
 * text.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Caching.Distributed;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using Newtonsoft.Json;
using ERPServer.DataAccess;
using ERPServer.Models;
using ERPServer.Utilities;
using ImsPosLibraryCore.BusinessModels;
using ImsPosLibraryCore.Core;
using ImsPosLibraryCore.DataAccessLayer;
using ImsPosLibraryCore.Models;
using Newtonsoft.Json.Serialization;

namespace ERPServer.Controllers
{
    public partial class CommonController : Controller
    {
        public async Task<IActionResult> getPIWiseBranchTransferOutVoucherData(dynamic VoucherObj)
        {
            try
            {
                ConnectingUser _connectingUser = _appState.GetConnectingUser(Request);

                dynamic mFunctionResponse = new FunctionResponse { status = "error", result = (object)"invalid mode" };


                // A null voucher stops here, before the data layer is called.
                if (VoucherObj == null)
                {
                    return BadRequest(JsonConvert.SerializeObject("Invalid voucher"));
                }

                mFunctionResponse = await _commonDal.viewPIWiseBranchTransferOutVoucherData(_connectingUser, VoucherObj);



                // Only an exact "ok" status succeeds; any other status yields 400.
                if (mFunctionResponse.status == "ok")
                {
                    // On success the whole response, status included, is serialized with the
                    // shared settings; on failure only its result is serialized.
                    var resultString = JsonConvert.SerializeObject(mFunctionResponse, _serializerSettings);
                    return new OkObjectResult(resultString);
                }
                else
                {
                    return new BadRequestObjectResult(JsonConvert.SerializeObject(mFunctionResponse.result));
                }
            }
            catch (Exception ex)
            {
                // Failures in user lookup, the data call or dynamic member access become 400
                // responses with the message.
                return BadRequest(JsonConvert.SerializeObject(ex.Message));
            }
        }
    }
}
