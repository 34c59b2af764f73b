/*
 * Two authorized GET endpoints pass the connecting user and their query values to the dashboard
 * data layer, then return its serialized payload: 200 when the layer reports status "ok" and 400
 * otherwise.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;

namespace ERPServer.Controllers
{
    public partial class DashBoardController : Controller
    {
        [HttpGet]
        [Authorize]
        [Route("api/getDashboardTopThreeSalesReturn")]
        public async Task<IActionResult> getDashboardTopThreeSalesReturn([FromQuery] string date)
        {
            // The user resolved from the request is passed to the data layer as its first
            // argument, with the date.
            var currentUser = _appState.GetConnectingUser(Request);

            dynamic result = await _DashBoardDAL.getDashboardTopThreeSalesReturn(currentUser, date);

            // Any status other than exactly "ok" leads to the 400 branch; both branches serialize
            // the same payload with the shared settings, so only the status code differs.
            if (result.status == "ok")
            {
                var finalresult = JsonConvert.SerializeObject(result.result, _serializerSettings);
                return new OkObjectResult(finalresult);
            }
            else
            {
                var finalresult = JsonConvert.SerializeObject(result.result, _serializerSettings);
                return new BadRequestObjectResult(finalresult);
            }
        }

        [HttpGet]
        [Authorize]
        [Route("api/getDashboardTopThreeStockHolding")]
        public async Task<IActionResult> getDashboardTopThreeStockHolding([FromQuery] string? mcode, [FromQuery] string? date, [FromQuery] string phiscalid)
        {
            var currentUser = _appState.GetConnectingUser(Request);

            dynamic result = await _DashBoardDAL.getDashboardTopThreeStockHolding(currentUser, mcode, date, phiscalid);

            // Same status check as the sales-return endpoint: "ok" gives 200, anything else gives
            // 400 with the data layer's payload as the body.
            if (result.status == "ok")
            {
                var finalresult = JsonConvert.SerializeObject(result.result, _serializerSettings);
                return new OkObjectResult(finalresult);
            }
            else
            {
                var finalresult = JsonConvert.SerializeObject(result.result, _serializerSettings);
                return new BadRequestObjectResult(finalresult);
            }

        }
    }

}
