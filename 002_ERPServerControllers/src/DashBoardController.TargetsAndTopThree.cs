/*
 * Two authorized GET endpoints resolve the calling user from the request through _appState, pass
 * that user and the query values to _DashBoardDAL, and turn the returned dynamic object into a
 * response. A status of "ok" sends the serialized result payload with 200; any other status sends
 * the same payload with 400.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Options;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Authorization;
using Newtonsoft.Json;
using System.Net.Http.Headers;
using ImsPosLibraryCore.Models;
using ERPServer.Options;
using ERPServer.DataAccess;
using Microsoft.Extensions.Configuration;

namespace ERPServer.Controllers
{
    public partial class DashBoardController : Controller
    {
        /// <summary>
        /// Query values arrive as raw strings and are forwarded unchanged, so any date or salesman
        /// format rules must be applied in the data layer.
        /// </summary>
        [HttpGet, Authorize, Route("api/getDashboardSalesByValueTarget")]
        public async Task<IActionResult> getDashboardSalesByValueTarget([FromQuery] string date, [FromQuery] string salesmanId, [FromQuery] string reporttype)
        {
            ConnectingUser connectingUser = _appState.GetConnectingUser(Request);
            dynamic result = await _DashBoardDAL.getDashboardSalesByValueTarget(connectingUser, date, salesmanId, reporttype);
            // Any status other than "ok", including null, takes the 400 branch.
            if(result.status == "ok")
            {
                // The result payload is turned into a string with the controller's shared
                // serializer settings before it is wrapped.
                var json = JsonConvert.SerializeObject(result.result, _serializerSettings);
                return new OkObjectResult(json);
            }
            else
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(result.result, _serializerSettings));
            }
        }
        /// <summary>
        /// Follows the same flow as the target endpoint but forwards only the date.
        /// </summary>
        [HttpGet, Authorize, Route("api/getDashboardTopThreeSales")]
        public async Task<IActionResult> getDashboardTopThreeSales([FromQuery] string date)
        {
            ConnectingUser connectingUser = _appState.GetConnectingUser(Request);
            dynamic result = await _DashBoardDAL.getDashboardTopThreeSales(connectingUser, date);
            if (result.status == "ok")
            {
                var json = JsonConvert.SerializeObject(result.result, _serializerSettings);
                return new OkObjectResult(json);
            }
            else
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(result.result, _serializerSettings));
            }
        }




    }
}
