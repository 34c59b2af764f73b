/*
 * Handles an authorized GET that looks up a barcode for a transaction by passing the calling user
 * and barcode to the data layer, then returns the result list serialized with the controller's
 * shared settings, either as 200 or as 400.
 */
using ERPServer.DataAccess;
using ERPServer.Options;
using ImsPosLibraryCore.Models;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using Microsoft.AspNetCore.Authorization;
using System;
using System.Threading.Tasks;

namespace ERPServer.Controllers
{
    public partial class ProductMasterController : Controller
    {
        [HttpGet]
        [Authorize]
        [Route("api/getBarcodeWiseProductForTran/{barcode}")]
        public async Task<IActionResult> GetBarcodeWiseProductForTran(string barcode)
        {
            ConnectingUser user = _appState.GetConnectingUser(Request);
            dynamic response = await _PDCon.getBarcodeWiseProductForTran(user, barcode);

            if (response.status == "ok")
            {
                // An empty lookup still answers 200, but with one placeholder entry whose BCODE is
                // "invalid", so the client gets one element instead of an empty array.
                if (response.result.Count == 0)
                {
                    response.result.Add(new TBarcode
                    {
                        BCODE = "invalid"
                    });
                }

                var responseJSON = JsonConvert.SerializeObject(response.result, _serializerSettings);
                return new OkObjectResult(responseJSON);
            }
            else
            {
                // Any status other than "ok" returns 400 carrying whatever result the data layer
                // supplied.
                var responseJSON = JsonConvert.SerializeObject(response.result, _serializerSettings);
                return new BadRequestObjectResult(responseJSON);
            }
        }

    }
}
