/*
 * Exposes authorized HTTP endpoints for route master records, paged lookup lists, route plans,
 * route schedules and an Excel export of routes. Each action reads the caller from the request
 * through AppState.GetConnectingUser. It passes that user and the request parameters to
 * RouteMasterDAL, then checks the returned status string: "ok" gives a 200 result and anything
 * else gives a 400. Most actions serialize the payload themselves with Newtonsoft and put the
 * resulting JSON string in the result. Some send only response.result and others the whole
 * response object. The controller holds no state besides its injected dependencies and the shared
 * serializer settings.
 */
using ERPServer.DataAccess;
using ERPServer.Models;
using ERPServer.Models.Dto;
using ERPServer.Options;
using ImsPosLibraryCore.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using System;
using System.Data;
using System.Dynamic;
using System.IO;
using System.Security.Claims;
using System.Threading.Tasks;

namespace ERPServer.Controllers
{
    /// <summary>
    /// No class-level route is declared, so each action carries its full "api/..." path in its own
    /// Route attribute.
    /// </summary>
    public class RouteMasterController : Controller
    {
        /// <summary>
        /// Indented formatting, applied only where an action passes these settings; the calls that
        /// omit them produce compact JSON.
        /// </summary>
        private Newtonsoft.Json.JsonSerializerSettings _serializerSettings;
        /// <summary>
        /// Every data read and write in this controller goes through this object, always with the
        /// connecting user as the first argument.
        /// </summary>
        private RouteMasterDAL _RouteMasterCon;
        private AppState _appState { get; }

        /// <summary>
        /// Both dependencies come from the ASP.NET Core container when the controller is activated
        /// for a request.
        /// </summary>
        public RouteMasterController(RouteMasterDAL routeMasterCon, AppState appState)
        {
            _RouteMasterCon = routeMasterCon;
            _appState = appState;
            _serializerSettings = new Newtonsoft.Json.JsonSerializerSettings
            {
                Formatting = Newtonsoft.Json.Formatting.Indented
            };
        }

        [Microsoft.AspNetCore.Mvc.HttpGet]
        [Microsoft.AspNetCore.Authorization.Authorize]
        [Microsoft.AspNetCore.Mvc.Route("api/getAllRouteMasterList")]
        public async Task<IActionResult> getAllRouteMasterList()
        {
            // Resolved per request from the incoming HTTP request, so each call works with the
            // identity of the current caller.
            ConnectingUser user = _appState.GetConnectingUser(Request);
            var response = await _RouteMasterCon.getRouteMasterList(user);
            // An exact, case-sensitive string comparison: a status such as "OK" or "error" takes
            // the 400 branch.
            if (response.status == "ok")
            {
                // Only the result payload is serialized here, so the client does not see the
                // status field on success.
                var jsonStr = JsonConvert.SerializeObject(response.result, _serializerSettings);
                return new OkObjectResult(jsonStr);
            }
            else
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(response.result, _serializerSettings));
            }
        }

        [Microsoft.AspNetCore.Mvc.HttpGet]
        [Microsoft.AspNetCore.Authorization.Authorize]
        [Microsoft.AspNetCore.Mvc.Route("api/getAllRouteMasterPagedList")]
        public async Task<IActionResult> getAllRouteMasterPagedList(ERPServer.Models.PagedQueryRequestDto query)
        {
            ConnectingUser user = _appState.GetConnectingUser(Request);
            var response = await _RouteMasterCon.getRouteMasterPagedList(user, query);
            if (response.status == "ok")
            {
                var jsonStr = JsonConvert.SerializeObject(response.result, _serializerSettings);                
                return new OkObjectResult(jsonStr);
            }
            else
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(response.result, _serializerSettings));
            }
        }

        [Microsoft.AspNetCore.Mvc.HttpGet]
        [Microsoft.AspNetCore.Authorization.Authorize]
        [Microsoft.AspNetCore.Mvc.Route("api/getHQPagedList")]
        public async Task<IActionResult> getHQPagedList(ERPServer.Models.PagedQueryRequestDto query)
        {
            ConnectingUser user = _appState.GetConnectingUser(Request);
            var response = await _RouteMasterCon.getHQPagedList(user, query);
            if (response.status == "ok")
            {
                var jsonStr = JsonConvert.SerializeObject(response.result, _serializerSettings);
                return new OkObjectResult(jsonStr);
            }
            else
            {
                // This error path omits the serializer settings, so its body is compact rather
                // than indented, unlike the sibling list actions.
                return new BadRequestObjectResult(JsonConvert.SerializeObject(response.result));
            }
        }

        [Microsoft.AspNetCore.Mvc.HttpGet]
        [Microsoft.AspNetCore.Authorization.Authorize]
        [Microsoft.AspNetCore.Mvc.Route("api/getBusinessTypePagedList")]
        public async Task<IActionResult> getBusinessTypePagedList(ERPServer.Models.PagedQueryRequestDto query)
        {
            ConnectingUser user = _appState.GetConnectingUser(Request);
            var response = await _RouteMasterCon.getBusinessTypePagedList(user, query);
            if (response.status == "ok")
            {
                var jsonStr = JsonConvert.SerializeObject(response.result, _serializerSettings);
                return new OkObjectResult(jsonStr);
            }
            else
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(response.result, _serializerSettings));
            }
        }

        [Microsoft.AspNetCore.Mvc.HttpGet]
        [Microsoft.AspNetCore.Authorization.Authorize]
        [Microsoft.AspNetCore.Mvc.Route("api/getTradeTypePagedList")]
        public async Task<IActionResult> getTradeTypePagedList(ERPServer.Models.PagedQueryRequestDto query)
        {
            ConnectingUser user = _appState.GetConnectingUser(Request);
            var response = await _RouteMasterCon.getTradeTypePagedList(user, query);
            if (response.status == "ok")
            {
                var jsonStr = JsonConvert.SerializeObject(response.result, _serializerSettings);
                return new OkObjectResult(jsonStr);
            }
            else
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(response.result, _serializerSettings));
            }
        }

        [Microsoft.AspNetCore.Mvc.HttpGet]
        [Microsoft.AspNetCore.Authorization.Authorize]
        [Microsoft.AspNetCore.Mvc.Route("api/getOutletTypePagedList")]
        public async Task<IActionResult> getOutletTypePagedList(ERPServer.Models.PagedQueryRequestDto query)
        {
            ConnectingUser user = _appState.GetConnectingUser(Request);
            var response = await _RouteMasterCon.getOutletTypePagedList(user, query);
            if (response.status == "ok")
            {
                var jsonStr = JsonConvert.SerializeObject(response.result, _serializerSettings);
                return new OkObjectResult(jsonStr);
            }
            else
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(response.result, _serializerSettings));
            }
        }

        [Microsoft.AspNetCore.Mvc.HttpGet]
        [Microsoft.AspNetCore.Authorization.Authorize]
        [Microsoft.AspNetCore.Mvc.Route("api/getTradeChannelPagedList")]
        public async Task<IActionResult> getTradeChannelPagedList(ERPServer.Models.PagedQueryRequestDto query)
        {
            ConnectingUser user = _appState.GetConnectingUser(Request);
            var response = await _RouteMasterCon.getTradeChannelPagedList(user, query);
            if (response.status == "ok")
            {
                var jsonStr = JsonConvert.SerializeObject(response.result, _serializerSettings);
                return new OkObjectResult(jsonStr);
            }
            else
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(response.result, _serializerSettings));
            }
        }

        /// <summary>
        /// POST is used so the free-form query object can arrive in the body; it is passed to the
        /// DAL as bound, without inspection here.
        /// </summary>
        [Microsoft.AspNetCore.Authorization.Authorize]
        [Microsoft.AspNetCore.Mvc.HttpPost]
        [Microsoft.AspNetCore.Mvc.Route("api/getRouteMaster")]
        public async Task<IActionResult> getRouteMaster([FromBody] object queryObj)
        {
            // Only this action and getRouteSchedule catch exceptions. An exception from the user
            // lookup or the DAL becomes a 400 whose body is the message serialized as a JSON
            // string, and elsewhere exceptions propagate.
            try
            {
                ConnectingUser user = _appState.GetConnectingUser(Request);
                var response = await _RouteMasterCon.getRouteMaster(user, queryObj);
                if (response.status == "ok")
                {
                    // The whole response object, including its status, is serialized here, unlike
                    // the list endpoints that send only the result.
                    var jsonStr = JsonConvert.SerializeObject(response, _serializerSettings);
                    return new OkObjectResult(jsonStr);
                }
                else
                {
                    return new BadRequestObjectResult(JsonConvert.SerializeObject(response.result));
                }
            }
            catch (Exception excp)
            {
                return (new BadRequestObjectResult(JsonConvert.SerializeObject(excp.Message)));
            }
        }

        [Microsoft.AspNetCore.Mvc.HttpPost]
        [Microsoft.AspNetCore.Authorization.Authorize]
        [Microsoft.AspNetCore.Mvc.Route("api/saveRouteMaster")]
        public async Task<IActionResult> saveRouteMaster([FromBody] FunctionRequest<RouteMasterDto> param)
        {
            ConnectingUser user = _appState.GetConnectingUser(Request);
            var response = await _RouteMasterCon.saveRouteMaster(user, param);
            if (response.status == "ok")
            {
                var jsonStr = JsonConvert.SerializeObject(response, _serializerSettings);
                return new OkObjectResult(jsonStr);
            }
            else
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(response.result));
            }
        }

        [Microsoft.AspNetCore.Mvc.HttpGet]
        [Microsoft.AspNetCore.Authorization.Authorize]
        [Microsoft.AspNetCore.Mvc.Route("api/getRoutePlan")]
        public async Task<IActionResult> getRoutePlan([FromQuery] string RouteCode)
        {
            ConnectingUser user = _appState.GetConnectingUser(Request);
            var response = await _RouteMasterCon.getRoutePlan(user, RouteCode);
            if (response.status == "ok")
            {
                var jsonStr = JsonConvert.SerializeObject(response, _serializerSettings);
                return new OkObjectResult(jsonStr);
            }
            else
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(response.result));
            }
        }

        [Microsoft.AspNetCore.Mvc.HttpPost]
        [Microsoft.AspNetCore.Authorization.Authorize]
        [Microsoft.AspNetCore.Mvc.Route("api/saveRouteSchedule")]
        public async Task<IActionResult> saveRouteSchedule([FromBody] FunctionRequest<RouteSchedule> param)
        {
            ConnectingUser user = _appState.GetConnectingUser(Request);
            // Only the data part goes to the DAL. If the body does not bind, param is null and
            // this line throws before any save is attempted.
            var jsonInput = param.data;
            var response = await _RouteMasterCon.saveRouteSchedule(user, jsonInput);
            if (response.status == "ok")
            {
                var jsonStr = JsonConvert.SerializeObject(response, _serializerSettings);
                return new OkObjectResult(jsonStr);
            }
            else
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(response.result));
            }
        }

        [Microsoft.AspNetCore.Authorization.Authorize]
        [Microsoft.AspNetCore.Mvc.HttpGet]
        [Microsoft.AspNetCore.Mvc.Route("api/getRouteSchedule")]
        public async Task<IActionResult> getRouteSchedule([FromQuery] string routeCode, int SalesmanID)
        {
            try
            {
                ConnectingUser user = _appState.GetConnectingUser(Request);
                var response = await _RouteMasterCon.getRouteSchedule(user, routeCode, SalesmanID);
                if (response.status == "ok")
                {
                    var jsonStr = JsonConvert.SerializeObject(response, _serializerSettings);
                    return new OkObjectResult(jsonStr);
                }
                else
                {
                    return new BadRequestObjectResult(JsonConvert.SerializeObject(response.result));
                }
            }
            catch (Exception excp)
            {
                return (new BadRequestObjectResult(JsonConvert.SerializeObject(excp.Message)));
            }
        }

        [Microsoft.AspNetCore.Mvc.HttpGet]
        [Microsoft.AspNetCore.Authorization.Authorize]
        [Microsoft.AspNetCore.Mvc.Route("api/getPagedRouteListBySalesManId/{salesManID}")]
        public async Task<IActionResult> getPagedRouteListBySalesManId(string salesManID, [FromQuery] int currentPage, [FromQuery] int maxResultCount, [FromQuery] string sort, [FromQuery] string filters, Object OrderBy = null)
        {
            ConnectingUser user = _appState.GetConnectingUser(Request);
            // The DAL is called with the arguments in the order user, currentPage, maxResultCount,
            // sort, filters, salesManID, which differs from the action's parameter order.
            var response = await _RouteMasterCon.getRoutePagedListBySalesManId(user, currentPage, maxResultCount, sort, filters, salesManID);
            if (response.status == "ok")
            {
                // Here the result object is handed to the framework's output formatter as is, not
                // pre-serialized as in the other actions.
                return new OkObjectResult(response.result);
            }
            else
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(response.result));
            }
        }

        [Microsoft.AspNetCore.Mvc.HttpPost]
        [Microsoft.AspNetCore.Authorization.Authorize]
        [Microsoft.AspNetCore.Mvc.Route("api/getRouteExcel")]
        public async Task<IActionResult> getRouteExcel()
        {
            // This empty DataSet is replaced by the DAL result on success and left unused on
            // failure.
            DataSet ds = new DataSet();
            ConnectingUser user = _appState.GetConnectingUser(Request);
            var response = await _RouteMasterCon.getRouteExcel(user);
            if (response.status == "ok")
            {
                // The cast requires the DAL to return a DataSet on success; any other type throws
                // an InvalidCastException, which this action does not catch.
                ds = (DataSet)response.result;
                ClosedXML.Excel.XLWorkbook wb = new ClosedXML.Excel.XLWorkbook();
                // Only the first table is exported, into a sheet named "header". A DataSet with no
                // tables makes this index throw.
                var worksheet1 = wb.Worksheets.Add(ds.Tables[0], "header");
                // The workbook is written to memory, so the whole file is built before any byte is
                // sent.
                MemoryStream stream = new MemoryStream();
                wb.SaveAs(stream);
                // SaveAs leaves the position at the end; rewinding makes the file result stream
                // from the first byte instead of sending an empty body.
                stream.Position = 0;
                // The file result writes out the stream and disposes it, and no download file name
                // is supplied, only the XLSX content type.
                return File(stream, "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet");
            }
            else
            {
                // On failure the whole response, not just its result, is returned indented so the
                // status travels with the error.
                return new BadRequestObjectResult(JsonConvert.SerializeObject(response, _serializerSettings));
            }
        }
    }
}
