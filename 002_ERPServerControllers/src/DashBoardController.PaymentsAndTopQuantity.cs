/*
 * Two authorized dashboard GET endpoints share one flow: resolve the calling user from the
 * request, pass it with the query values to the dashboard data layer, then serialize the result
 * into a 200 when the status is "ok" or a 400 otherwise.
 */
using System.Collections.Immutable;
using System.Threading.Tasks;
using ERPServer.DataAccess;
using ERPServer.Models;
using ERPServer.Options;
using ImsPosLibraryCore.DataAccessLayer;
using ImsPosLibraryCore.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace ERPServer.Controllers
{
    public partial class DashBoardController : Controller
    {
        [HttpGet()]
        [Authorize]
        [Route("api/getDashBoardReceivePayment")]
        public async Task<IActionResult> getDashBoardReceivePayment([FromQuery] string date, [FromQuery] string div, [FromQuery] string fyid)
        {     
            ConnectingUser _user = _appState.GetConnectingUser(Request);
            // The query strings go to the data layer as given, with no parsing or checks here.
            var response = await _DashBoardDAL.getDasyboardReceivePayment(_user,  date,  div,  fyid);
         
            if (response.status == "ok") {
               
                return new OkObjectResult(JsonConvert.SerializeObject(response.result,_serializerSettings));
               
            }
            // Any status other than exactly "ok" lands here, and the body is still the serialized
            // result from the data layer.
            return new BadRequestObjectResult(JsonConvert.SerializeObject(response.result,_serializerSettings));

        }

        [HttpGet()]
        [Authorize]
        [Route("api/getDashboardTopSalesByQty")]
        public async Task<IActionResult> getDashboardTopSalesByQty([FromQuery] string date, [FromQuery] string div, [FromQuery] string fyid, [FromQuery] int reportmode)
        {
            ConnectingUser _user = _appState.GetConnectingUser(Request);
            // When reportmode is absent from the query, binding leaves it at zero.
            var response = await _DashBoardDAL.getDashboardTopSalesByQty(_user, date, div, fyid, reportmode);

            if (response.status == "ok")
            {

                return new OkObjectResult(JsonConvert.SerializeObject(response.result, _serializerSettings));

            }
            return new BadRequestObjectResult(JsonConvert.SerializeObject(response.result, _serializerSettings));


        }
    }
}
