/*
 * Exposes salesman-related HTTP endpoints as a thin layer over SalesmanDAL. They cover salesman
 * lists and details, paged lists of members, retailers, distributor and importer codes, RSM, ASM
 * and sales officers, routes and customers per salesman, saving, and an Excel export. Every action
 * needs an authorized caller and first resolves a ConnectingUser from the request through
 * AppState. It then passes that user and the request values to one data-access method and branches
 * on whether the returned FunctionResponse status is exactly "ok". Success gives 200 with the
 * result, the whole response or a spreadsheet file; otherwise the action returns 400 with a JSON
 * body.
 */
using ClosedXML.Excel;
using ImsPosLibraryCore.Models;
using ERPServer.DataAccess;
using ERPServer.Options;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using System;
using System.Data;
using System.IO;
using System.Threading.Tasks;
using ERPServer.Models;

namespace ERPServer.Controllers
{
    /// <summary>
    /// Derives from Controller without ApiController, so a complex parameter with no source
    /// attribute, like PagedQueryRequestDto, is bound from route, query and form values rather than
    /// the body, and an invalid model is not rejected automatically before the action runs.
    /// </summary>
    public class SalesmanController : Controller
    {
        /// <summary>
        /// Data-access object behind every endpoint; each action hands its work to exactly one of
        /// its methods and only interprets the FunctionResponse that comes back.
        /// </summary>
        private SalesmanDAL _saleCon;
        /// <summary>
        /// Supplies the ConnectingUser for the current request; each action calls GetConnectingUser
        /// before anything else and passes the result into the data layer with its other arguments.
        /// </summary>
        private ERPServer.Options.AppState _appState { get; }
        /// <summary>
        /// Indented formatting applied only on success paths; most error bodies are serialized with
        /// default settings, so they come out compact.
        /// </summary>
        private JsonSerializerSettings _serializerSettings;
        /// <summary>
        /// Both dependencies are injected by the container; the serializer settings are built here,
        /// once per controller instance.
        /// </summary>
        public SalesmanController(SalesmanDAL SaleCon, AppState appState)
        {
            _saleCon = SaleCon;
            _appState = appState;
            _serializerSettings = new JsonSerializerSettings
            {
                Formatting = Formatting.Indented,
            };
        }

        [HttpGet]
        [Authorize]
        [Route("api/getSalesmanList")]
        public async Task<IActionResult> getSalesmanList()
        {
            ConnectingUser connectingUser = this._appState.GetConnectingUser(Request);
            FunctionResponse response = new FunctionResponse();
            var _responseResult = await _saleCon.getSalesmanList(connectingUser);
            response = _responseResult;
            // Status is compared as an exact, case-sensitive string, so any other value, including
            // null, falls through to the 400 branch.
            if (response.status == "ok")
            {
                // The result is turned into indented JSON text here and handed to Ok as a string,
                // so the framework receives pre-serialized text rather than an object it formats
                // itself.
                var json = JsonConvert.SerializeObject(response.result,_serializerSettings);
                return Ok(json);
            }
            // On failure only the result part is sent, serialized without indentation; the status
            // value itself is not included in the body.
            return BadRequest(JsonConvert.SerializeObject(response.result));
        }

        /// <summary>
        /// Same pattern as getSalesmanList, but the paging query object is filled by model binding
        /// from the request values, on this GET typically the query string, and passed unchanged to
        /// the DAL.
        /// </summary>
        [HttpGet]
        [Authorize]
        [Route("api/getSalesmanPagedList")]
        public async Task<IActionResult> getSalesmanPagedList(PagedQueryRequestDto query)
        {
            ConnectingUser connectingUser = this._appState.GetConnectingUser(Request);
            FunctionResponse response = new FunctionResponse();
            var _responseResult = await _saleCon.getSalesmanPagedList(connectingUser, query);
            response = _responseResult;
            if (response.status == "ok")
            {
                var json = JsonConvert.SerializeObject(response.result, _serializerSettings);
                return Ok(json);
            }
            return BadRequest(JsonConvert.SerializeObject(response.result));
        }
        /// <summary>
        /// Identical in shape to getSalesmanPagedList; only the DAL method differs, so paging and
        /// filtering rules for members live in the data layer.
        /// </summary>
        [HttpGet]
        [Authorize]
        [Route("api/getMemberPagedList")]
        public async Task<IActionResult> getMemberPagedList(PagedQueryRequestDto query)
        {
            ConnectingUser connectingUser = this._appState.GetConnectingUser(Request);
            FunctionResponse response = new FunctionResponse();
            var _responseResult = await _saleCon.getMemberPagedList(connectingUser, query);
            response = _responseResult;
            if (response.status == "ok")
            {
                var json = JsonConvert.SerializeObject(response.result, _serializerSettings);
                return Ok(json);
            }
            return BadRequest(JsonConvert.SerializeObject(response.result));
        }

        /// <summary>
        /// Takes an untyped JSON body and forwards it as-is, so which fields matter is decided by
        /// the DAL. On success the whole FunctionResponse, status included, is serialized rather
        /// than just its result.
        /// </summary>
        [Authorize]
        [HttpPost]
        [Route("api/getSalesman")]
        public async Task<IActionResult> getSalesman([FromBody] object queryObj)
        {
            try
            {
                ConnectingUser connectingUser = this._appState.GetConnectingUser(Request);
                // Declared dynamic, so response.status and response.result are resolved at run
                // time against whatever object the DAL returns.
                dynamic response = new FunctionResponse();
                var _responseResult = await _saleCon.getSalesman(connectingUser, queryObj);
                response = _responseResult;
                if (response.status == "ok")
                {
                    var json = JsonConvert.SerializeObject(response, _serializerSettings);
                    return Ok(json);
                }
                return BadRequest(JsonConvert.SerializeObject(response.result));
            }
            catch (Exception ex)
            {
                // Any exception from user resolution or the DAL becomes a 400 whose body is the
                // message encoded as a JSON string, quotes included.
                return BadRequest(JsonConvert.SerializeObject(ex.Message));
            }
        }

        /// <summary>
        /// salesManID comes from the path, while currentPage, maxResultCount, sort and filters come
        /// from the query string; an absent page value binds to 0 and absent strings to null, and
        /// these are passed on as they are.
        /// </summary>
        [HttpGet]
        [Authorize]
        [Route("api/getPagedCustomerListBySalesMan/{salesManID}")]
        public async Task<IActionResult> getPagedCustomerListBySalesMan(string salesManID, [FromQuery] int currentPage, [FromQuery] int maxResultCount, [FromQuery] string sort, [FromQuery] string filters, object OrderBy = null)
        {
            ConnectingUser connectingUser = this._appState.GetConnectingUser(Request);
            FunctionResponse response = new FunctionResponse();
            var _responseResult = await _saleCon.getCustomerPagedListBySalesMan(connectingUser, currentPage, maxResultCount, sort, filters, salesManID);
            response = _responseResult;
            var json = JsonConvert.SerializeObject(response);
            if (response.status == "ok")
            {
                // Here the result object goes to Ok directly and is formatted by the framework's
                // output formatter, unlike the endpoints that pre-serialize to a string.
                return Ok(response.result);
            }
            return BadRequest(JsonConvert.SerializeObject(response.result));
        }

        /// <summary>
        /// Same shape as getPagedCustomerListBySalesMan, calling the route variant of the DAL query
        /// with the same paging arguments in the same order.
        /// </summary>
        [HttpGet]
        [Authorize]
        [Route("api/getPagedRouteListBySalesMan/{salesManID}")]
        public async Task<IActionResult> getPagedRouteListBySalesMan(string salesManID, [FromQuery] int currentPage, [FromQuery] int maxResultCount, [FromQuery] string sort, [FromQuery] string filters, object OrderBy = null)
        {
            ConnectingUser connectingUser = this._appState.GetConnectingUser(Request);
            FunctionResponse response = new FunctionResponse();
            var _responseResult = await _saleCon.getRoutePagedListBySalesMan(connectingUser, currentPage, maxResultCount, sort, filters, salesManID);
            response = _responseResult;
            var json = JsonConvert.SerializeObject(response);
            if (response.status == "ok")
            {
                return Ok(response.result);
            }
            return BadRequest(JsonConvert.SerializeObject(response.result));
        }
        /// <summary>
        /// Both the salesman id and the route are path segments, so a request must supply both to
        /// match this template; they are passed last, after the paging arguments.
        /// </summary>
        [HttpGet]
        [Authorize]
        [Route("api/getPagedCustomerListBySalesmanAndRoute/{salesManId}/{route}")]
        public async Task<IActionResult> getPagedCustomerListBySalesmanAndRoute(string salesManId, string route, [FromQuery] int currentPage, [FromQuery] int maxResultCount, [FromQuery] string sort, [FromQuery] string filters, object OrderBy = null)
        {
            ConnectingUser connectingUser = this._appState.GetConnectingUser(Request);
            FunctionResponse response = new FunctionResponse();
            var _responseResult = await _saleCon.getPagedCustomerListBySalesmanAndRoute(connectingUser, currentPage, maxResultCount, sort, filters, salesManId, route);
            response = _responseResult;
            var json = JsonConvert.SerializeObject(response);
            if (response.status == "ok")
            {
                return Ok(response.result);
            }
            return BadRequest(JsonConvert.SerializeObject(response.result));
        }


        /// <summary>
        /// The body is forwarded untyped to the DAL for saving. Success returns the full response
        /// and failure only its result. There is no try/catch here, so an exception escapes to the
        /// framework's error handling.
        /// </summary>
        [HttpPost]
        [Authorize]
        [Route("api/saveSalesman")]
        public async Task<IActionResult> saveSalesman([FromBody] object param)
        {
            ConnectingUser connectingUser = this._appState.GetConnectingUser(Request);
            // Declared dynamic like in getSalesman, so the status check below is bound at run
            // time.
            dynamic response = new FunctionResponse();
            var _responseResult = await _saleCon.saveSalesman(connectingUser, param);
            response = _responseResult;
            if (response.status == "ok")
            {
                var json = JsonConvert.SerializeObject(response, _serializerSettings);
                return Ok(json);
            }
            return BadRequest(JsonConvert.SerializeObject(response.result));
        }
        /// <summary>
        /// SSMCODE is read from the query string; if it is absent it binds to null and is passed to
        /// the DAL as such.
        /// </summary>
        [HttpGet]
        [Authorize]
        [Route("api/getRouteBySalesMan")]
        public async Task<IActionResult> getRouteBySalesMan([FromQuery] String SSMCODE)
        {
            ConnectingUser connectingUser = this._appState.GetConnectingUser(Request);
            FunctionResponse response = new FunctionResponse();
            var _responseResult = await _saleCon.getRouteBySalesMan(connectingUser, SSMCODE);
            response = _responseResult;
            if (response.status == "ok")
            {
                var json = JsonConvert.SerializeObject(response.result, _serializerSettings);
                return Ok(json);
            }
            return BadRequest(JsonConvert.SerializeObject(response.result));
        }

        /// <summary>
        /// Unlike getRouteBySalesMan, success here serializes the whole response, status included,
        /// not just its result.
        /// </summary>
        [HttpGet]
        [Authorize]
        [Route("api/getSSMCODEBySalesMan")]
        public async Task<IActionResult> getSSMCODEBySalesMan([FromQuery] String SALESMANID)
        {
            ConnectingUser connectingUser = this._appState.GetConnectingUser(Request);
            FunctionResponse response = new FunctionResponse();
            var _responseResult = await _saleCon.getssmcodeBySalesMan(connectingUser, SALESMANID);
            response = _responseResult;
            if (response.status == "ok")
            {
                var json = JsonConvert.SerializeObject(response, _serializerSettings);
                return Ok(json);
            }
            return BadRequest(JsonConvert.SerializeObject(response.result));
        }

        /// <summary>
        /// Same paged-query pattern as getSalesmanPagedList, calling the retailer query in the DAL.
        /// </summary>
        [HttpGet]
        [Authorize]
        [Route("api/getRetailerPagedList")]
        public async Task<IActionResult> getRetailerPagedList(PagedQueryRequestDto query)
        {
            ConnectingUser connectingUser = this._appState.GetConnectingUser(Request);
            FunctionResponse response = new FunctionResponse();
            var _responseResult = await _saleCon.getRetailerPagedList(connectingUser, query);
            response = _responseResult;
            if (response.status == "ok")
            {
                var json = JsonConvert.SerializeObject(response.result, _serializerSettings);
                return Ok(json);
            }
            return BadRequest(JsonConvert.SerializeObject(response.result));
        }

        /// <summary>
        /// Same paged-query pattern, calling the distributor-code query.
        /// </summary>
        [HttpGet]
        [Authorize]
        [Route("api/getDistributorCodePagedList")]
        public async Task<IActionResult> getDistributorCodePagedList(PagedQueryRequestDto query)
        {
            ConnectingUser connectingUser = this._appState.GetConnectingUser(Request);
            FunctionResponse response = new FunctionResponse();
            var _responseResult = await _saleCon.getDistributorCodePagedList(connectingUser, query);
            response = _responseResult;
            if (response.status == "ok")
            {
                var json = JsonConvert.SerializeObject(response.result, _serializerSettings);
                return Ok(json);
            }
            return BadRequest(JsonConvert.SerializeObject(response.result));
        }

        /// <summary>
        /// Same paged-query pattern, calling the importer-code query.
        /// </summary>
        [HttpGet]
        [Authorize]
        [Route("api/getImporterCodePagedList")]
        public async Task<IActionResult> getImporterCodePagedList(PagedQueryRequestDto query)
        {
            ConnectingUser connectingUser = this._appState.GetConnectingUser(Request);
            FunctionResponse response = new FunctionResponse();
            var _responseResult = await _saleCon.getImporterCodePagedList(connectingUser, query);
            response = _responseResult;
            if (response.status == "ok")
            {
                var json = JsonConvert.SerializeObject(response.result, _serializerSettings);
                return Ok(json);
            }
            return BadRequest(JsonConvert.SerializeObject(response.result));
        }

        /// <summary>
        /// Same paged-query pattern, calling the RSM query.
        /// </summary>
        [HttpGet]
        [Authorize]
        [Route("api/getRSMPagedList")]
        public async Task<IActionResult> getRSMPagedList(PagedQueryRequestDto query)
        {
            ConnectingUser connectingUser = this._appState.GetConnectingUser(Request);
            FunctionResponse response = new FunctionResponse();
            var _responseResult = await _saleCon.getRSMPagedList(connectingUser, query);
            response = _responseResult;
            if (response.status == "ok")
            {
                var json = JsonConvert.SerializeObject(response.result, _serializerSettings);
                return Ok(json);
            }
            return BadRequest(JsonConvert.SerializeObject(response.result));
        }
        /// <summary>
        /// Same paged-query pattern, calling the ASM query.
        /// </summary>
        [HttpGet]
        [Authorize]
        [Route("api/getASMPagedList")]
        public async Task<IActionResult> getASMPagedList(PagedQueryRequestDto query)
        {
            ConnectingUser connectingUser = this._appState.GetConnectingUser(Request);
            FunctionResponse response = new FunctionResponse();
            var _responseResult = await _saleCon.getASMPagedList(connectingUser, query);
            response = _responseResult;
            if (response.status == "ok")
            {
                var json = JsonConvert.SerializeObject(response.result, _serializerSettings);
                return Ok(json);
            }
            return BadRequest(JsonConvert.SerializeObject(response.result));
        }
        /// <summary>
        /// ASM comes from the path segment, while the paging query is model-bound from the
        /// remaining request values; both go to the DAL together with the user.
        /// </summary>
        [HttpGet]
        [Authorize]
        [Route("api/getSalesOfficerPagedList/{ASM}")]
        public async Task<IActionResult> getSalesOfficerPagedList(PagedQueryRequestDto query, string ASM)
        {
            ConnectingUser connectingUser = this._appState.GetConnectingUser(Request);
            FunctionResponse response = new FunctionResponse();
            var _responseResult = await _saleCon.getSalesOfficerPagedList(connectingUser, query, ASM);
            response = _responseResult;
            if (response.status == "ok")
            {
                var json = JsonConvert.SerializeObject(response.result, _serializerSettings);
                return Ok(json);
            }
            return BadRequest(JsonConvert.SerializeObject(response.result));
        }
        /// <summary>
        /// Same shape as getPagedCustomerListBySalesmanAndRoute, with salesman id and route from
        /// the path, but it calls the retailer variant in the DAL.
        /// </summary>
        [HttpGet]
        [Authorize]
        [Route("api/getPagedRetailerListBySalesmanAndRouteId/{salesManId}/{route}")]
        public async Task<IActionResult> getPagedRetailerListBySalesmanAndRouteId(string salesManId, string route, [FromQuery] int currentPage, [FromQuery] int maxResultCount, [FromQuery] string sort, [FromQuery] string filters, object OrderBy = null)
        {
            ConnectingUser connectingUser = this._appState.GetConnectingUser(Request);
            FunctionResponse response = new FunctionResponse();
            var _responseResult = await _saleCon.getPagedRetailerListBySalesmanAndRouteId(connectingUser, currentPage, maxResultCount, sort, filters, salesManId, route);
            response = _responseResult;
            var json = JsonConvert.SerializeObject(response);
            if (response.status == "ok")
            {
                return Ok(response.result);
            }
            return BadRequest(JsonConvert.SerializeObject(response.result));
        }

        /// <summary>
        /// Both codes come from the query string and either may be null if omitted; success returns
        /// the whole response including status.
        /// </summary>
        [HttpGet]
        [Authorize]
        [Route("api/getRouteNamebySalesmanandRouteCode")]
        public async Task<IActionResult> GetRouteNamebySalesmanandRouteCode([FromQuery] String SSMCODE, [FromQuery] String ROUTECODE)
        {
            ConnectingUser connectingUser = this._appState.GetConnectingUser(Request);
            FunctionResponse response = new FunctionResponse();
            var _responseResult = await _saleCon.GetRouteNameBySalesmanandRouteCode(connectingUser, SSMCODE, ROUTECODE);
            response = _responseResult;
            if (response.status == "ok")
            {
                var json = JsonConvert.SerializeObject(response, _serializerSettings);
                return Ok(json);
            }
            return BadRequest(JsonConvert.SerializeObject(response.result));
        }

        /// <summary>
        /// Looks up the salesman for a route code from the query string; success returns the whole
        /// response, failure only its result.
        /// </summary>
        [HttpGet]
        [Authorize]
        [Route("api/getSalesmanFromRouteCode")]
        public async Task<IActionResult> GetSalesmanFromRouteCode([FromQuery] String routeCode)
        {
            ConnectingUser connectingUser = this._appState.GetConnectingUser(Request);
            FunctionResponse response = new FunctionResponse();
            var _responseResult = await _saleCon.GetSalesmanFromRouteCode(connectingUser, routeCode);
            response = _responseResult;
            if (response.status == "ok")
            {
                var json = JsonConvert.SerializeObject(response, _serializerSettings);
                return Ok(json);
            }
            return BadRequest(JsonConvert.SerializeObject(response.result));
        }

        /// <summary>
        /// Builds an Excel workbook in memory from the DAL's data and streams it back as the
        /// response body.
        /// </summary>
        [HttpPost]
        [Authorize]
        [Route("api/getSalesmanExcel")]
        public async Task<IActionResult> getSalesmanExcel()
        {
            DataSet retData = new DataSet();
            ConnectingUser connectingUser = this._appState.GetConnectingUser(Request);
            FunctionResponse response = new FunctionResponse();
            var _responseResult = await _saleCon.getSalesmanExcel(connectingUser);
            response = _responseResult;
            if (response.status == "ok")
            {
                // The cast assumes the DAL returns a DataSet on success; any other type throws
                // InvalidCastException, which is not caught in this action.
                retData = (DataSet)response.result;
                XLWorkbook wb = new XLWorkbook();
                // Only the first table is exported, on a sheet named header; a DataSet with no
                // tables makes Tables[0] throw.
                var worksheet = wb.Worksheets.Add(retData.Tables[0], "header");
                MemoryStream stream = new MemoryStream();
                wb.SaveAs(stream);
                // Saving leaves the stream position at the end; rewinding lets the file result
                // send the workbook from its first byte instead of sending an empty body.
                stream.Position = 0;
                // No download name is given, so the response carries the spreadsheet content type
                // without a suggested file name.
                return File(stream, "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet");
            }
            // Failure here serializes the whole response with indentation, unlike most other
            // actions, which send only the compact result.
            return BadRequest(JsonConvert.SerializeObject(response, _serializerSettings));
        }

        /// <summary>
        /// Takes no parameters, because the company id is read from the caller's own profile rather
        /// than from the request.
        /// </summary>
        [HttpGet]
        [Authorize]
        [Route("api/getSalesmanByCompanyId")]
        public async Task<IActionResult> getSalesmanByCompanyId()
        {
            try
            {
                ConnectingUser connectingUser = this._appState.GetConnectingUser(Request);
                // A missing profile or CompanyInfo throws NullReferenceException here, which the
                // catch below turns into a 400.
                string CompanyId = connectingUser.userProfile.CompanyInfo.COMPANYID;
                FunctionResponse response = new FunctionResponse();
                var _responseResult = await _saleCon.getSalesmanByCompanyId(connectingUser, CompanyId);
                response = _responseResult;
                if (response.status == "ok")
                {
                    var json = JsonConvert.SerializeObject(response, _serializerSettings);
                    return Ok(json);
                }
                return BadRequest(JsonConvert.SerializeObject(response.result));
            }
            catch (Exception ex)
            {
                // Unlike getSalesman, the message is returned as a plain string without JSON
                // encoding.
                return BadRequest(ex.Message);
            }
        }
    }
}
