/*
 * Serves two authorized GET dashboard endpoints, top-five scheme utilization and a report
 * dashboard. Each resolves the calling user from the request and passes it, with the query's date
 * range, type or mode, category and cache values, to the dashboard data layer. A reply with status
 * "ok" becomes a 200 result; any other status becomes a 400 result. In both cases the reply's
 * result is serialized with the shared serializer settings.
 */
using System;
using System.Threading.Tasks;
using ERPServer.DataAccess;
using ERPServer.Options;
using ImsPosLibraryCore.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;

namespace ERPServer.Controllers
{
    public partial class DashBoardController : Controller
    {
        [HttpGet]
        [Authorize]
        [Route("api/getDAB_TOP5SCHEMEUTILIZATION")]

        public async Task<IActionResult> getTopFiveScemeutilizationDashBoard(ConnectingUser conUser, DateTime date1, DateTime date2, string Type, int category, int cache)
        {

            // The acting user is resolved from the incoming request through the shared app state.
            ConnectingUser _conUser = _appState.GetConnectingUser(Request);

            dynamic result = await _DashBoardDAL.getTopFiveScemeutilizationDashBoard(_conUser, date1, date2, Type, category, cache);

            if (result.status == "ok")
            {
                // The payload is turned into a JSON string first, so the response body carries
                // that pre-serialized string.
                var settingResult = JsonConvert.SerializeObject(result.result, _serializerSettings);
                return new OkObjectResult(settingResult);

            }
            else
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(result.result, _serializerSettings));
            }
        }

        [HttpGet]
        [Authorize]
        [Route("api/getDAB_REPORT_DASHBOARD")]

        public async Task<IActionResult> getDAB_REPORT_DASHBOARD(ConnectingUser conUser, DateTime date1, DateTime date2, int ReportMode, int category, int cache)
        {

            ConnectingUser _conUser = _appState.GetConnectingUser(Request);

            // Follows the same status check and serialization as the scheme utilization endpoint.
            dynamic result = await _DashBoardDAL.getDAB_REPORT_DASHBOARD(_conUser, date1, date2, ReportMode, category, cache);

            if (result.status == "ok")
            {
                var settingResult = JsonConvert.SerializeObject(result.result, _serializerSettings);
                return new OkObjectResult(settingResult);

            }
            else
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(result.result, _serializerSettings));
            }
        }
    }
}
