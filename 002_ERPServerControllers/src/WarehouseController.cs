/*
 * ASP.NET Core MVC endpoints for reading, paging, saving and deleting warehouse data, each behind
 * authorization. Every action first resolves the calling user from the request through AppState,
 * then passes that user and the request data to WarehouseDal, which returns a FunctionResponse. A
 * status of "ok" becomes a 200 response carrying a JSON string; any other status becomes a 400.
 * The list actions serialize only the response's result, while getWarehouse, saveWarehouse and
 * deleteWarehouse serialize the whole response on success.
 */
using ERPServer.DataAccess;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;
using System.Web;
using ERPServer.Options;
using ERPServer.Models;
using Microsoft.AspNetCore.Cors;
using ImsPosLibraryCore.Models;
using Microsoft.AspNetCore.Authorization;

namespace ERPServer.Controllers
{
    /// <summary>
    /// The class has no route prefix, so each action's Route attribute gives its full path under
    /// "api/".
    /// </summary>
    public class WarehouseController : Controller
    {
        /// <summary>
        /// Data-access object that runs every warehouse query and change; the controller only
        /// shapes its responses.
        /// </summary>
        private WarehouseDal _wareCon;
        /// <summary>
        /// Supplies the connecting user for each request; every action calls it before touching
        /// WarehouseDal.
        /// </summary>
        private AppState _appState { get; }
        private JsonSerializerSettings _serializerSettings;

        public WarehouseController(WarehouseDal wareCon, AppState appState)
        {
            _wareCon = wareCon;
            _appState = appState;
            // These indented settings are used for all success bodies, but the failure paths of
            // getWarehouse, saveWarehouse and deleteWarehouse serialize without them.
            _serializerSettings = new JsonSerializerSettings() { Formatting = Formatting.Indented };
        }

        [Authorize]
        [HttpGet]
        [Route("api/getAllWarehouseList")]
        public async Task<IActionResult> GetWarehouseList()
        {
            FunctionResponse result;
            // The user is resolved per request and passed down, so the data layer can scope
            // results to the caller.
            ConnectingUser user = _appState.GetConnectingUser(Request);
            result = await _wareCon.getWarehouseList(user);

            // This is an exact string comparison: any other status, null included, is answered
            // with 400 and the result payload.
            if (result.status == "ok")
            {
                string jsonString = JsonConvert.SerializeObject(result.result, _serializerSettings);
                // The body is a string that already holds JSON, so the client receives the
                // serialized result rather than an object.
                return new OkObjectResult(jsonString);
            }
            else
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(result.result, _serializerSettings));
            }
        }

        [Authorize]
        [HttpGet]
        [Route("api/getAllWarehousePagedList")]
        public async Task<IActionResult> getAllWarehousePagedList(PagedQueryRequestDto query)
        {
            FunctionResponse result;
            ConnectingUser user = _appState.GetConnectingUser(Request);
            // The paging request is unpacked into separate page, page size, sort and filter
            // arguments for the data layer.
            result = await _wareCon.getWarehousePagedList(user, query.currentPage, query.maxResultCount, query.sort, query.filters);

            if (result.status == "ok")
            {
                string jsonString = JsonConvert.SerializeObject(result.result, _serializerSettings);
                return new OkObjectResult(jsonString);
            }
            else
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(result.result, _serializerSettings));
            }
        }
        
        [Authorize]
        [HttpGet]
        [Route("api/getSellableWarehouseForPI")]
        public async Task<IActionResult> getSellableWarehouseForPI(PagedQueryRequestDto query)
        {
            FunctionResponse result;
            ConnectingUser user = _appState.GetConnectingUser(Request);
            // Uses the same paging arguments as the full list, but returns only the warehouses
            // that the data layer counts as sellable for PI.
            result = await _wareCon.getSellableWarehouseForPI(user, query.currentPage, query.maxResultCount, query.sort, query.filters);

            if (result.status == "ok")
            {
                string jsonString = JsonConvert.SerializeObject(result.result, _serializerSettings);
                return new OkObjectResult(jsonString);
            }
            else
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(result.result, _serializerSettings));
            }
        }


        [Authorize]
        [HttpPost]
        [Route("api/getWarehouse")]
        public async Task<IActionResult> getWarehouse([FromBody] object queryObj)
        {
            try
            {
                ConnectingUser user = _appState.GetConnectingUser(Request);
                var result = await _wareCon.getWarehouse(user, queryObj);
                if (result.status == "ok")
                {
                    // Unlike the list endpoints, the whole FunctionResponse is serialized here,
                    // status included, not just its result.
                    var jsonString = JsonConvert.SerializeObject(result, _serializerSettings);
                    return new OkObjectResult(jsonString);
                }
                else
                {
                    return new BadRequestObjectResult(JsonConvert.SerializeObject(result.result));
                }
            }
            catch (Exception ex)
            {
                // Any exception thrown by the user lookup or the data call is returned as a 400
                // whose body is only the exception message.
                return new BadRequestObjectResult(JsonConvert.SerializeObject(ex.Message));
            }
        }

        [HttpPost]
        [Authorize]
        [Route("api/saveWarehouse")]
        public async Task<IActionResult> saveWarehouse([FromBody] object param)
        {
            ConnectingUser user = _appState.GetConnectingUser(Request);
            var result = await _wareCon.SaveWarehouse(user, param);
            if (result.status == "ok")
            {
                var jsonString = JsonConvert.SerializeObject(result, _serializerSettings);
                return new OkObjectResult(jsonString);
            }
            else
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(result.result));
            }
        }


        [HttpPost]
        [Authorize]
        [Route("api/deleteWarehouse")]
        public async Task<IActionResult> deleteWarehouse([FromBody] FunctionRequest<Warehouse> queryObj)
        {
            try
            {
                ConnectingUser user = _appState.GetConnectingUser(Request);
                var result = await _wareCon.deleteWarehouse(user, queryObj);
                if (result.status == "ok")
                {
                    var jsonString = JsonConvert.SerializeObject(result, _serializerSettings);
                    return new OkObjectResult(jsonString);
                }
                else
                {
                    return new BadRequestObjectResult(JsonConvert.SerializeObject(result.result));
                }
            }
            catch (Exception ex)
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(ex.Message));
            }
        }

        [Authorize]
        [HttpGet]
        [Route("api/getUnsalableWarehousePagedList")]
        public async Task<IActionResult> getAllUnsalableWarehousePagedList(PagedQueryRequestDto query)
        {
            FunctionResponse result;
            ConnectingUser user = _appState.GetConnectingUser(Request);
            // The same paging arguments as getAllWarehousePagedList, for the warehouses that are
            // not sellable.
            result = await _wareCon.getUnsalableWarehousePagedList(user, query.currentPage, query.maxResultCount, query.sort, query.filters);

            if (result.status == "ok")
            {
                string jsonString = JsonConvert.SerializeObject(result.result, _serializerSettings);
                return new OkObjectResult(jsonString);
            }
            else
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(result.result, _serializerSettings));
            }
        }

        [Authorize]
        [HttpGet]
        [Route("api/getWarehouseTypePagedList")]
        public async Task<IActionResult> GetWarehouseTypePagedList(PagedQueryRequestDto query)
        {
            FunctionResponse result;
            ConnectingUser user = _appState.GetConnectingUser(Request);
            // Same paging pattern as the warehouse lists, but it queries warehouse types instead
            // of warehouses.
            result = await _wareCon.getWarehouseTypePagedList(user, query.currentPage, query.maxResultCount, query.sort, query.filters);

            if (result.status == "ok")
            {
                string jsonString = JsonConvert.SerializeObject(result.result, _serializerSettings);
                return new OkObjectResult(jsonString);
            }
            else
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(result.result, _serializerSettings));
            }
        }

    }
}
