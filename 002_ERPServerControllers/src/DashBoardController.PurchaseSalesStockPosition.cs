/*
 * Two authorized GET endpoints resolve the calling user from the request and pass it to the
 * dashboard data-access layer, along with the date, division, fiscal-year id and report mode. They
 * return that layer's result as a JSON string built with the shared serializer settings. A status
 * of "ok" gives a 200 response, and any other status gives a 400 with the serialized result as its
 * body.
 */
using ERPServer.DataAccess;
using ERPServer.Options;
using ImsPosLibraryCore.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace ERPServer.Controllers
{
    public partial class DashBoardController : Controller
    {
        [Authorize]
        [HttpGet]
        [Route("api/getPurchaseSalesReport")]
        public async Task<IActionResult> getPurchaseSalesReport([FromQuery] string date,[FromQuery] string div,[FromQuery] string fyid,[FromQuery] int reportmode)
        {
            ConnectingUser connecting_user= _appState.GetConnectingUser(this.Request);
            // The response is dynamic, so its status and result members are bound only at runtime.
            dynamic response = await _DashBoardDAL.getPurchaseSalesReport(connecting_user,date,div,fyid,reportmode);
            if(response.status=="ok")
            {
                var result = JsonConvert.SerializeObject(response.result,_serializerSettings);
                return new OkObjectResult(result);
            }
            else
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(response.result, _serializerSettings));
            }
        }

        [Authorize]
        [HttpGet]
        [Route("api/getDashboardStockPosition")]
        public async Task<IActionResult> getDashboardStockPosition([FromQuery] string date,[FromQuery] string div,[FromQuery] string fyid,[FromQuery] int reportmode)
        {
            ConnectingUser connecting_user= _appState.GetConnectingUser(this.Request);
            // This follows the same status check and serialization as the purchase-sales endpoint,
            // but calls the stock-position query.
            dynamic response = await _DashBoardDAL.getDashBoardStockPosition(connecting_user,date,div,fyid,reportmode);
            if(response.status=="ok")
            {
                var result = JsonConvert.SerializeObject(response.result,_serializerSettings);
                return new OkObjectResult(result);
            }
            else
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(response.result, _serializerSettings));
            }
        }
    }
}
