/*
 * Serves two authorized dashboard GET endpoints for top-five sales figures. Each one resolves the
 * calling user from the request, passes the date range, Type, category and cache values to the
 * dashboard data-access layer, and turns its dynamic reply into an HTTP response.
 */
using ERPServer.Models;
using ERPServer.Options;
using ERPServer.DataAccess;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using ImsPosLibraryCore.Models;
using ImsPosLibraryCore.BusinessModels;
using Microsoft.AspNetCore.Authorization;
using ClosedXML;
using System.Net.Mail;
using WButility = ClosedXML.Excel.XLWorkbook;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.FileProviders;
using SixLabors.ImageSharp;
using Microsoft.Data.SqlClient;
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.Logging;
using System.Security.Claims;
using System.IdentityModel.Tokens.Jwt;
using Hangfire;
using System.Web;
using Microsoft.Extensions.Caching.Memory;

namespace ERPServer.Controllers
{
    public partial class DashBoardController : Controller
    {
        [HttpGet]
        [Authorize]
        [Route("api/getDAB_TOP5STOCKIESTSALES")]
        public async Task<IActionResult> getTopFiveStockSalesDashboard( [FromQuery] string date1,[FromQuery] string date2,[FromQuery] int Type, [FromQuery] int Category,int cache)
        {

            // The user is resolved first because the data-access call takes it as its first
            // argument.
            ConnectingUser user = _appState.GetConnectingUser(Request);

            // The reply is dynamic, so if it lacks a status or result member, the lookup fails at
            // runtime rather than at compile time.
            dynamic result = await _DashBoardDAL.getTopFiveStockSalesDashboard(user, date1, date2, Type, Category, cache);

            // Only the exact string "ok" counts as success; any other status, including one that
            // differs only in case, falls through to a bad request.
            if (result.status == "ok")
            {
                return new OkObjectResult(JsonConvert.SerializeObject(result.result, _serializerSettings));
            }
            else
            {

                // Failure replies still serialize result.result, so the error payload returns
                // through the same serializer settings as successful data.
                return new BadRequestObjectResult(JsonConvert.SerializeObject(result.result, _serializerSettings));
            }
        }
        [HttpGet]
        [Authorize]
        [Route("api/getDAB_TOP5PRODUCTSALES")]
        public async Task<IActionResult> getTopFiveProductSalesDashBoard([FromQuery] string date1, [FromQuery] string date2, [FromQuery] int Type,[FromQuery] int category, int cache)
        {

            ConnectingUser user = _appState.GetConnectingUser(Request);
            // Like the stock endpoint, but it routes to the product query with the lowercase
            // category parameter.
            dynamic result = await _DashBoardDAL.getTopFiveProductSalesDashBoard(user, date1, date2, Type, category, cache);

            if (result.status == "ok")
            {
                return new OkObjectResult(JsonConvert.SerializeObject(result.result, _serializerSettings));
            }
            else
            {

                return new BadRequestObjectResult(JsonConvert.SerializeObject(result.result, _serializerSettings));
            }
        }


    }
}
