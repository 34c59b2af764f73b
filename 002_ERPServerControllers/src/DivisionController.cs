/*
 * Exposes division, warehouse, voucher type, fiscal year, beat plan and salesman lookups and saves
 * as authorized HTTP endpoints, each of which hands its work to DivisionDal. Every action follows
 * the same path. It resolves the calling user from the request through AppState, awaits one DAL
 * call with that user plus any query, route or body values, and then checks the returned
 * FunctionResponse status. A status of exactly "ok" gives a 200 carrying the payload serialized to
 * an indented JSON string, and anything else gives a 400 carrying the serialized result. The DAL
 * and AppState are injected, and the serializer settings are built once per controller instance
 * and shared by every action.
 */
using System;
using System.Threading.Tasks;
using ERPServer.DataAccess;
using ERPServer.Helpers;
using ERPServer.Models;
using ERPServer.Options;
using ImsPosLibraryCore.BusinessModels;
using ImsPosLibraryCore.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;

namespace ERPServer.Controllers {
    /// <summary>
    /// The class has no route prefix, so each action declares an absolute path under api/. It
    /// derives from Controller without being marked as an API controller, so a body that fails to
    /// bind reaches the action as null rather than producing an automatic 400.
    /// </summary>
    public class DivisionController : Controller
    {
        /// <summary>
        /// Performs every query and save; the controller only forwards the user and parameters to
        /// it.
        /// </summary>
        DivisionDal _divCon;
        /// <summary>
        /// Source of the ConnectingUser that each action derives from the current request.
        /// </summary>
        private readonly AppState _appState;
        private readonly JsonSerializerSettings _serializerSettings;
        public DivisionController(DivisionDal divCon,
            AppState appState) {
            _divCon = divCon;
            _appState = appState;
            // Indented formatting is applied to success bodies. Most error paths call
            // SerializeObject without these settings, so their bodies come out compact.
            _serializerSettings = new JsonSerializerSettings
            {
                Formatting = Formatting.Indented
            };
        }
        [Authorize]
        [HttpGet]
        [Route("api/getDivisionList")]
        public  async Task<IActionResult> Get() {
            // The user is resolved per request before the DAL call, because every DAL method here
            // takes it as its first argument.
            ConnectingUser user = _appState.GetConnectingUser(Request);
            FunctionResponse _response = await _divCon.getDivisionList(user);
            // The comparison is ordinal and case-sensitive, so a status such as "OK" or "Ok" falls
            // into the 400 branch.
            if (_response.status == "ok") {
                // Only result is serialized, not the status wrapper, so callers of this endpoint
                // receive the bare payload.
                string _JSON = JsonConvert.SerializeObject(_response.result, _serializerSettings);
                return new OkObjectResult(_JSON);
            }
            else
                return new BadRequestObjectResult(JsonConvert.SerializeObject(_response.result));
        }

        /// <summary>
        /// Same flow as the division list, with the user as the only DAL argument.
        /// </summary>
        [Authorize]
        [HttpGet]
        [Route("api/getAllVoucherType")]
        public async Task<IActionResult> getAllVoucherType() {
            ConnectingUser user = _appState.GetConnectingUser(Request);
            FunctionResponse _response = await _divCon.getAllVoucherType(user);
            if (_response.status == "ok") {
                string _JSON = JsonConvert.SerializeObject(_response.result, _serializerSettings);
                return new OkObjectResult(_JSON);
            }
            else
                return new BadRequestObjectResult(JsonConvert.SerializeObject(_response.result));
        }

        /// <summary>
        /// The action name differs from its route; clients reach it through getDIV.
        /// </summary>
        [Authorize]
        [HttpGet]
        [Route("api/getDIV")]
        public async Task<IActionResult> ShortDIV()
        {
            ConnectingUser user = _appState.GetConnectingUser(Request);
            FunctionResponse _response = await _divCon.getDIV(user);
            if (_response.status == "ok") {
                string _JSON = JsonConvert.SerializeObject(_response.result, _serializerSettings);
                return new OkObjectResult(_JSON);
            }
            else
                return new BadRequestObjectResult(JsonConvert.SerializeObject(_response.result));
        }

        /// <summary>
        /// All four values come from the query string. An absent currentPage or maxResultCount
        /// binds to 0 and an absent sort or filters binds to null, and the DAL receives them
        /// without any check here.
        /// </summary>
        [Authorize]
        [HttpGet]
        [Route("api/getDivisionPagedlist")]
        public async Task<IActionResult> getDivisionPagedlist([FromQuery] int currentPage,
            [FromQuery] int maxResultCount,
            [FromQuery] string sort,
            [FromQuery] string filters) {
            ConnectingUser user = _appState.GetConnectingUser(Request);
            FunctionResponse _response = await _divCon.getDivisionPagedList(user,currentPage
                , maxResultCount, sort, filters);
            if (_response.status == "ok") {
                string _JSON = JsonConvert.SerializeObject(_response.result, _serializerSettings);
                return new OkObjectResult(_JSON);
            }
            else
                return new BadRequestObjectResult(JsonConvert.SerializeObject(_response.result));
        }

        /// <summary>
        /// The body is bound as an untyped object and passed through to SaveDivision unchanged, so
        /// the DAL alone decides what shape it accepts.
        /// </summary>
        [HttpPost]
        [Authorize]
        [Route("api/saveDivision")]
        [Authorize]
        public async Task<IActionResult> saveDivision([FromBody] object param) {
            ConnectingUser user = _appState.GetConnectingUser(Request);
            FunctionResponse _response = await _divCon.SaveDivision(user,param);
            if (_response.status == "ok") {
                // On success the whole FunctionResponse, status included, is serialized, unlike
                // the list endpoints that return only result.
                string _JSON = JsonConvert.SerializeObject(_response, _serializerSettings);
                return new OkObjectResult(_JSON);
            }
            else
                return new BadRequestObjectResult(JsonConvert.SerializeObject(_response.result));
        }

        [Authorize]
        [HttpPost]
        [Route("api/getDivision")]
        public async Task<IActionResult> getDivision([FromBody] object queryObj) {
            // This is the only action that catches exceptions. A throw from user resolution or the
            // DAL becomes a 400 whose body is the JSON-encoded exception message, whereas the
            // other actions let exceptions propagate to the pipeline.
            try {
                ConnectingUser user = _appState.GetConnectingUser(Request);
                FunctionResponse _response = await _divCon.getDivision(user,queryObj);
                if (_response.status == "ok") {
                    // As with saveDivision, the full response object is returned rather than just
                    // result.
                    string _JSON = JsonConvert.SerializeObject(_response, _serializerSettings);
                    return new OkObjectResult(_JSON);
                }
                else
                    return new BadRequestObjectResult(JsonConvert.SerializeObject(_response.result));

            }
            catch(Exception ex) {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(ex.Message));

            }
        }

        /// <summary>
        /// Takes nothing but the caller; the DAL decides which divisions qualify.
        /// </summary>
        [Authorize]
        [HttpGet]
        [Route("api/getNotLoginDivisionList")]
        public async Task<IActionResult> getNotLoginDivisionList() {
            ConnectingUser user = _appState.GetConnectingUser(Request);
            FunctionResponse _response = await _divCon.getNotLoginDivisionList(user);
            if (_response.status == "ok") {
                string _JSON = JsonConvert.SerializeObject(_response.result, _serializerSettings);
                return new OkObjectResult(_JSON);
            }
            else
                return new BadRequestObjectResult(JsonConvert.SerializeObject(_response.result));
        }

        /// <summary>
        /// Same single-argument flow as the division variant above, served from the DAL's warehouse
        /// query.
        /// </summary>
        [Authorize]
        [HttpGet]
        [Route("api/getNotLoginWarehouseList")]
        public async Task<IActionResult> getNotLoginWarehouseList() {
            ConnectingUser user = _appState.GetConnectingUser(Request);
            FunctionResponse _response = await _divCon.getNotLoginWarehouseList(user);
            if (_response.status == "ok") {
                string _JSON = JsonConvert.SerializeObject(_response.result, _serializerSettings);
                return new OkObjectResult(_JSON);
            }
            else
                return new BadRequestObjectResult(JsonConvert.SerializeObject(_response.result));
        }

        /// <summary>
        /// Same flow as the previous warehouse list, calling the DAL's other warehouse lookup.
        /// </summary>
        [Authorize]
        [HttpGet]
        [Route("api/getLoginWarehouseList")]
        public async Task<IActionResult> getLoginWarehouseList() {
            ConnectingUser user = _appState.GetConnectingUser(Request);
            FunctionResponse _response = await _divCon.getLoginWarehouseList(user);
            if (_response.status == "ok") {
                string _JSON = JsonConvert.SerializeObject(_response.result, _serializerSettings);
                return new OkObjectResult(_JSON);
            }
            else
                return new BadRequestObjectResult(JsonConvert.SerializeObject(_response.result));
        }

        /// <summary>
        /// The USER query value travels separately from the connecting user, so the lookup can name
        /// a user other than the caller. A missing value arrives at the DAL as null.
        /// </summary>
        [Authorize]
        [HttpGet]
        [Route("api/getDivisionByUser")]
        public async Task<IActionResult> getDivisionByUser([FromQuery] string USER) {
            ConnectingUser user = _appState.GetConnectingUser(Request);
            FunctionResponse _response = await _divCon.getDivisionByUser(user,USER);
            if (_response.status == "ok") {
                string _JSON = JsonConvert.SerializeObject(_response.result, _serializerSettings);
                return new OkObjectResult(_JSON);
            }
            else
                return new BadRequestObjectResult(JsonConvert.SerializeObject(_response.result));


        }

        /// <summary>
        /// A missing DIVISION query value reaches the DAL as null; no check is made here.
        /// </summary>
        [Authorize]
        [HttpGet]
        [Route("api/getWarehouseByDivision")]
        public async Task<IActionResult> getWarehouseByDivision([FromQuery] string DIVISION) {
            ConnectingUser user = _appState.GetConnectingUser(Request);
            FunctionResponse _response = await _divCon.getWarehouseByDivision(user,DIVISION);
            if (_response.status == "ok") {
                string _JSON = JsonConvert.SerializeObject(_response.result, _serializerSettings);
                return new OkObjectResult(_JSON);
            }
            else
                return new BadRequestObjectResult(JsonConvert.SerializeObject(_response.result));
        }


        /// <summary>
        /// Same flow as the other parameterless lists, returning the DAL's result payload on
        /// success.
        /// </summary>
        [Authorize]
        [HttpGet]
        [Route("api/getPhiscalYearList")]
        public async Task<IActionResult> getPhiscalYearList() {
            ConnectingUser user = _appState.GetConnectingUser(Request);
            FunctionResponse _response = await _divCon.getPhiscalYearList(user);
            if (_response.status == "ok") {
                string _JSON = JsonConvert.SerializeObject(_response.result, _serializerSettings);
                return new OkObjectResult(_JSON);
            }
            else
                return new BadRequestObjectResult(JsonConvert.SerializeObject(_response.result));
        }

        /// <summary>
        /// With no binding attribute, options is a complex type filled from matching query string
        /// or route values by property name.
        /// </summary>
        [HttpGet]
        [Authorize]
        [Route("api/getDivPagedList")]
        public async Task<IActionResult> getDivPagedList(PagedQueryRequestDto options)
        {
            ConnectingUser user = _appState.GetConnectingUser(Request);
            FunctionResponse result =
                await _divCon.getDivPagedList(user,options);
            // Both branches here use the indented settings, including the 400 body.
            if (result.status == "ok")
            {
                string _JSON = JsonConvert.SerializeObject(result.result, _serializerSettings);
                return new OkObjectResult(_JSON);
            }
            else
                return new BadRequestObjectResult(JsonConvert.SerializeObject(result.result, _serializerSettings));
        }


        [HttpPost]
        [Authorize]
        [Route("api/saveBeatPlan")]
        public async Task<IActionResult> saveBeatPlan([FromBody] FunctionRequest<OutletwiseBeat> param)
        {
            ConnectingUser user = _appState.GetConnectingUser(Request);
            // If the body is missing or fails to bind, param is null and this line throws before
            // the DAL is reached. Only data is forwarded; any other members of the wrapper are not
            // read.
            OutletwiseBeat plan = param.data;
            var result = await _divCon.SaveBeatPlan(user, plan);
            if (result.status == "ok")
            {
                // The whole response, not just result, is serialized on success.
                string _JSON = JsonConvert.SerializeObject(result, _serializerSettings);
                return new OkObjectResult(_JSON);
            }
            else
                return new BadRequestObjectResult(JsonConvert.SerializeObject(result.result));
        }


        /// <summary>
        /// The route segment is named companyID while the path says BySSMCODE; the value is
        /// forwarded to getBeatPlans exactly as given.
        /// </summary>
        [HttpGet]
        [Authorize]
        [Route("api/getBeatPlanBySSMCODE/{companyID}")]
        public async Task<IActionResult> getBeatPlans([FromRoute] string companyID)
        {
            ConnectingUser user = _appState.GetConnectingUser(Request);
            FunctionResponse result = await _divCon.getBeatPlans(user, companyID);
            if (result.status == "ok")
            {
                string _JSON = JsonConvert.SerializeObject(result.result, _serializerSettings);
                return new OkObjectResult(_JSON);
            }
            else
                return new BadRequestObjectResult(JsonConvert.SerializeObject(result.result));
        }

        /// <summary>
        /// Returns the DAL's paged result directly, and both the 200 and 400 bodies use indented
        /// JSON.
        /// </summary>
        [HttpGet]
        [Authorize]
        [Route("api/getCompanyIDPagedList")]

        public async Task<IActionResult> getCompanyIDPagedList(PagedQueryRequestDto query)
        {
            ConnectingUser user = _appState.GetConnectingUser(Request);
            var respo = await _divCon.getCompanyIDPagedList(user,query);
            if (respo.status == "ok")
                return new OkObjectResult(JsonConvert.SerializeObject(respo.result, _serializerSettings));
            else
                return new BadRequestObjectResult(JsonConvert.SerializeObject(respo.result, _serializerSettings));
                
        }

        /// <summary>
        /// companyID is filled from the matching route segment and query from the query string, and
        /// both go to the DAL together with the user.
        /// </summary>
        [HttpGet]
        [Authorize]
        [Route("api/getSalesmanPagedList/{companyID}")]

        public async Task<IActionResult> getSalesmanPagedList(PagedQueryRequestDto query ,string companyID)
        {
            ConnectingUser user = _appState.GetConnectingUser(Request);
            var respo = await _divCon.getSalesmanPagedList(user, query,companyID);
            if (respo.status == "ok")
                return new OkObjectResult(JsonConvert.SerializeObject(respo.result, _serializerSettings));
            else
                return new BadRequestObjectResult(JsonConvert.SerializeObject(respo.result, _serializerSettings));

        }

        /// <summary>
        /// The ssmcode route segment is passed to the DAL without validation; an empty segment
        /// would not match this route.
        /// </summary>
        [HttpGet]
        [Authorize]
        [Route("api/getSalesmanRoute/{ssmcode}")]
        public async Task<IActionResult> getSalesmanRoute([FromRoute] string ssmcode)
        {
            ConnectingUser user = _appState.GetConnectingUser(Request);
            FunctionResponse result = await _divCon.getSalesmanRoute(user, ssmcode);
            if (result.status == "ok")
            {
                string _JSON = JsonConvert.SerializeObject(result.result, _serializerSettings);
                return new OkObjectResult(_JSON);
            }
            else
                return new BadRequestObjectResult(JsonConvert.SerializeObject(result.result));
        }

        [HttpGet]
        [Authorize]
        [Route("api/getSalesHierarchyTypePagedList/{type}")]
        public async Task<IActionResult> getSalesHierarchyTypePagedList(PagedQueryRequestDto dto, string type)
        {
            ConnectingUser user = _appState.GetConnectingUser(Request);
            // The action receives dto before type, but the DAL method takes type before dto, so
            // the arguments are reordered in this call.
            FunctionResponse result = await _divCon.getSalesHierarchyByTypePagedList(user, type,dto);
            if (result.status == "ok")
            {
                string _JSON = JsonConvert.SerializeObject(result.result, _serializerSettings);
                return new OkObjectResult(_JSON);
            }
            else
                return new BadRequestObjectResult(JsonConvert.SerializeObject(result.result));
        }
    }
}
