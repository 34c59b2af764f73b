/*
 * Exposes two authorized GET endpoints that pass a date, division, fiscal-year id and report mode,
 * plus the caller's identity, to the dashboard data-access layer. Each endpoint then serializes
 * the returned payload to JSON with the shared serializer settings. A status of "ok" gives 200 and
 * any other status gives 400.
 */
using ERPServer.DataAccess;
using ERPServer.Options;
using ImsPosLibraryCore.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;

namespace ERPServer.Controllers
{
    public partial class DashBoardController : Controller
    {
        [HttpGet]
        [Authorize]
        [Route("api/getDashboardTopSalesByValue")]
        public async Task<IActionResult> getDashboardTopSalesByValue([FromQuery] string date, [FromQuery] string div, [FromQuery] string fyid, [FromQuery] int reportmode)
        {
            ConnectingUser cUser;
            // The user is resolved from the current request so the data layer gets the caller's
            // identity along with the query values.
            cUser = _appState.GetConnectingUser(Request);
            // The result is dynamic, so its status and result members are bound at runtime and the
            // call fails if they are absent.
            dynamic result = await _DashBoardDAL.getDashboardTopSalesByValue(cUser, date, div, fyid, reportmode);
            if (result.status == "ok")
            {
                return new OkObjectResult(JsonConvert.SerializeObject(result.result, _serializerSettings));
            }

            // Any status other than "ok" ends up here, and the payload is still serialized as the
            // response body.
            return new BadRequestObjectResult(JsonConvert.SerializeObject(result.result, _serializerSettings));
        }

        [HttpGet]
        [Authorize]
        [Route("api/getDashboardSalesContribution")]
        public async Task<IActionResult> getDashboardSalesContribution([FromQuery] string date, [FromQuery] string div, [FromQuery] string fyid, [FromQuery] int reportmode)
        {
            ConnectingUser cUser;
            cUser = _appState.GetConnectingUser(Request);
            // This follows the same steps as the top-sales endpoint and differs only in the
            // data-access method it calls.
            dynamic result = await _DashBoardDAL.getDashboardSalesContribution(cUser, date, div, fyid, reportmode);
            if (result.status == "ok")
            {
                return new OkObjectResult(JsonConvert.SerializeObject(result.result, _serializerSettings));
            }

            return new BadRequestObjectResult(JsonConvert.SerializeObject(result.result, _serializerSettings));
        }

    }
}
