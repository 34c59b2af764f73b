/*
 * Three authenticated GET endpoints each resolve the calling user from the request and query the
 * product data layer, by product code or for the SFA product list. A status of "ok" becomes a 200
 * response and any other status a 400. The two code-based endpoints send a JSON string built with
 * the shared serializer settings. The SFA endpoint returns the response object itself and converts
 * thrown exceptions into an error response.
 */
using ERPServer.DataAccess;
using ImsPosLibraryCore.Models;
using ImsPosLibraryCore.DataAccessLayer;
using ERPServer.Options;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;

namespace ERPServer.Controllers
{
    public partial class ProductMasterController : Controller
    {

        [HttpGet]
        [Authorize]
        [Route("api/getParentWiseProduct/{mcode}")]
        public async Task<IActionResult> GetParentWiseProduct(string mcode)
        {
            ConnectingUser user = _appState.GetConnectingUser(Request);
            var result = await _PDCon.getParentWiseProduct(user,mcode);
            if(result.status == "ok")
            {
                // On success only the inner result payload is serialized, not the status wrapper.
                var xc = JsonConvert.SerializeObject(result.result, _serializerSettings);
                return Ok(xc);
            }
            else
            {
                var xc = JsonConvert.SerializeObject(result.result, _serializerSettings);
                return BadRequest(xc);
            }
        }


        [HttpGet]
        [Authorize]
        [Route("api/getProduct/{mcode}")]
        public async Task<IActionResult> GetProduct(string mcode)
        {
            ConnectingUser user = _appState.GetConnectingUser(Request);
            var resultJson = new ProductSaveAndUpdate();
            resultJson.ConnString = user.userConnectionString;
            var result = await _PDCon.getProduct(user,mcode);
            if (result.status == "ok")
            {
                // Unlike the error branch and the parent-wise endpoint, the whole response, status
                // included, is serialized here.
                var xc = JsonConvert.SerializeObject(result, _serializerSettings);
                return Ok(xc);
            }
            else
            {
                var xc = JsonConvert.SerializeObject(result.result, _serializerSettings);
                return BadRequest(xc);
            }
        }


        [HttpGet]
        [Authorize]
        [Route("api/getProductSFA")]
        public IActionResult getProductForSFA()
        {
            try
            {
                ConnectingUser user = _appState.GetConnectingUser(Request);
                FunctionResponse result = _PDCon.getProductForSFA(user);

                
                if (result.status == "ok")
                {
                    return Ok(result);
                }
                else
                {
                    // A fresh error response is built, so only the message of the failed result
                    // reaches the client.
                    return BadRequest(new FunctionResponse() { status = "error", success = false, message = result.message });

                }
            }
            catch (Exception ex)
            {
                // Failures in user resolution or the data call become a 400 carrying the exception
                // message.
                return BadRequest(new FunctionResponse() { status = "error", success = false, message = ex.Message });

            }
        }

    }
}
