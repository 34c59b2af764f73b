/*
 * Serves two authorized GET endpoints that return dashboard high sales and high sales returns for
 * a fiscal id. Each resolves the caller from the request and passes it, with the id, to the
 * dashboard data layer. It then maps the dynamic reply: status "ok" gives 200 and any other status
 * gives 400, both carrying the serialized result.
 */
using Modal = ImsPosLibraryCore.Models;
using Newtonsoft.Json;
using ClosedXML.Excel;
using ERPServer.Options;
using ImsPosLibraryCore.Models;
using ImsPosLibraryCore.Core;
using ERPServer.DataAccess;
using System.Threading.Tasks;
using System;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Http;
using ImsPosLibraryCore.DataAccessLayer;
using Microsoft.Data.SqlClient;
using ERPServer.Models;
using Microsoft.AspNetCore.Authorization;
using ImsPosLibraryCore.BusinessModels;


namespace ERPServer.Controllers
{
    public partial class DashBoardController : Controller
    {
        [HttpGet]
        [Authorize]
        [Route("api/getDashboardHighSales")]
        public async Task<IActionResult> getDashboardHighSales([FromQuery] string phiscalid)
        {
            ConnectingUser connectingUser = _appState.GetConnectingUser(this.Request);
            dynamic result = await _DashBoardDAL.getDashboardHighSales(connectingUser, phiscalid);
            // The status member is bound at runtime from a dynamic object, and the comparison is
            // case-sensitive.
            if (result.status == "ok")
            {
                // The result is serialized with the controller's shared settings before being
                // wrapped.
                var jsonResult = JsonConvert.SerializeObject(result.result, _serializerSettings);
                return new OkObjectResult(jsonResult);
            }
            else
            {
                // Failures return the data layer's result, serialized the same way.
                return new BadRequestObjectResult(JsonConvert.SerializeObject(result.result, _serializerSettings));
            }
        }

        [HttpGet]
        [Authorize]
        [Route("api/getDashboardHighSalesReturn")]
        public async Task<IActionResult> getDashboardHighSalesReturn([FromQuery] string phiscalid)
        {
            ConnectingUser connectingUser = _appState.GetConnectingUser(this.Request);
            // This endpoint follows the same flow as the high-sales endpoint and differs only in
            // the data-layer method it calls.
            dynamic result = await _DashBoardDAL.getDashboardHighSalesReturn(connectingUser, phiscalid);
            if (result.status == "ok")
            {
                var jsonResult = JsonConvert.SerializeObject(result.result, _serializerSettings);
                return new OkObjectResult(jsonResult);
            }
            else
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(result.result, _serializerSettings));
            }
        }


    }
}
