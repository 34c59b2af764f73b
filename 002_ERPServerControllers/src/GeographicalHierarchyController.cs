/*
 * Serves authorized HTTP endpoints that list, page, look up and save geographical hierarchy
 * records, plus a product category line list. Each action gets the caller from
 * AppState.GetConnectingUser using the current request. It passes that user and any query or body
 * data to the injected GeographicalHierarchyDAL, then checks the status field of the DAL's reply.
 * A status of "ok" gives a 200 result and any other value gives a 400. Either way the action
 * returns JSON text it has already serialized with Newtonsoft, not an object for MVC to format.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Authorization;
using ERPServer.DataAccess;
using ERPServer.Options;
using Newtonsoft.Json;
using ERPServer.Models;
using ERPServer.Models.Dto;
using ImsPosLibraryCore.Models;

namespace ERPServer.Controllers
{
    public class GeographicalHierarchyController : Controller
    {
        private GeographicalHierarchyDAL _GeographicalHierarchyCon;
        /// <summary>
        /// Indented formatting shared by the actions. Some 400 paths serialize without these
        /// settings, so those bodies come out compact.
        /// </summary>
        private JsonSerializerSettings _serializerSettings;

        private AppState _appState { get; }
        public GeographicalHierarchyController(GeographicalHierarchyDAL geographicalHierarchyCon, AppState appState)
        {
            _GeographicalHierarchyCon = geographicalHierarchyCon;
            _appState = appState;
            _serializerSettings = new JsonSerializerSettings { Formatting = Formatting.Indented };
        }

        [HttpGet]
        [Authorize]
        [Route(template: "api/getAllGeographicalHierarchyList")]
        public async Task<IActionResult> getAllGeographicalHierarchyList()
        {
            ConnectingUser connectingUser = _appState.GetConnectingUser(Request);

            // The reply is dynamic, so status and result are resolved at runtime. This action has
            // no try/catch, so any exception from the DAL or the binder goes to the pipeline.
            dynamic response = await _GeographicalHierarchyCon.getGeographicalHierarchyList(connectingUser);
            if (response.status == "ok")
            {
                // Only the result part is sent on success. The status wrapper is dropped here and
                // in the other GET actions.
                var result = JsonConvert.SerializeObject(response.result, _serializerSettings);
                return new OkObjectResult(result);
            }
            else
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(response.result, _serializerSettings));
            }
        }

        [HttpGet]
        [Authorize]
        [Route(template: "api/getProdcutCategoryLineList")]
        public async Task<IActionResult> getProdcutCategoryLineList()
        {
            ConnectingUser connectingUser = _appState.GetConnectingUser(Request);

            dynamic response = await _GeographicalHierarchyCon.getProductCategoryLine(connectingUser);
            if (response.status == "ok")
            {
                var result = JsonConvert.SerializeObject(response.result, _serializerSettings);
                return new OkObjectResult(result);
            }
            else
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(response.result, _serializerSettings));
            }
        }

        [Authorize]
        [HttpPost]
        [Route(template: "api/getGeographicalHierarchyParentList")]
        public async Task<IActionResult> getGeographicalHierarchyParentList([FromBody] object queryObj)
        {
            // The try/catch turns any exception thrown while handling the request into a 400 whose
            // body is the JSON-encoded exception message.
            try
            {
                ConnectingUser connectingUser = _appState.GetConnectingUser(Request);

                dynamic response = await _GeographicalHierarchyCon.getGeographicalHierarchyParentList(connectingUser, queryObj);
                if (response.status == "ok")
                {
                    // Unlike the GET actions, the whole reply is serialized, so the client sees
                    // both status and result.
                    var result = JsonConvert.SerializeObject(response, _serializerSettings);
                    return new OkObjectResult(result);
                }
                else
                {
                    return new BadRequestObjectResult(JsonConvert.SerializeObject(response.result));
                }
            }
            catch (Exception ex)
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(ex.Message));
            }
        }

        [HttpGet]
        [Authorize]
        [Route(template: "api/getAllGeographicalHierarchyPagedList")]
        public async Task<IActionResult> getAllGeographicalHierarchyPagedList([FromQuery] int currentPage, [FromQuery] int maxResultCount, [FromQuery] string sort, [FromQuery] string filters)
        {
            ConnectingUser connectingUser = _appState.GetConnectingUser(Request);

            dynamic response = await _GeographicalHierarchyCon.getGeographicalHierarchyPagedList(connectingUser, currentPage, maxResultCount, sort, filters);
            if (response.status == "ok")
            {
                var result = JsonConvert.SerializeObject(response.result, _serializerSettings);
                return new OkObjectResult(result);
            }
            else
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(response.result, _serializerSettings));
            }
        }

        [Authorize]
        [HttpPost]
        [Route(template: "api/getGeographicalHierarchy")]
        public async Task<IActionResult> getGeographicalHierarchy([FromBody] object queryObj)
        {
            try
            {
                ConnectingUser connectingUser = _appState.GetConnectingUser(Request);

                // Same flow as the parent-list action: the whole reply on "ok", only its result on
                // failure, and the exception message if something throws.
                dynamic response = await _GeographicalHierarchyCon.getGeographicalHierarchy(connectingUser, queryObj);
                if (response.status == "ok")
                {
                    var result = JsonConvert.SerializeObject(response, _serializerSettings);
                    return new OkObjectResult(result);
                }
                else
                {
                    return new BadRequestObjectResult(JsonConvert.SerializeObject(response.result));
                }
            }
            catch (Exception ex)
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(ex.Message));
            }
        }

        [HttpPost]
        [Authorize]
        [Route(template: "api/saveGeographicalHierarchy")]
        public async Task<IActionResult> saveGeographicalHierarchy([FromBody] RequestDto<GeographicalHierarchyDto> param)
        {
            ConnectingUser connectingUser = _appState.GetConnectingUser(Request);

            // The reply is statically typed here, not dynamic, so its status and result members
            // are checked at compile time. There is no try/catch, so save errors that throw go to
            // the pipeline.
            var response = await _GeographicalHierarchyCon.saveGeographcialHierarchy(connectingUser, param);
            if (response.status == "ok")
            {
                var result = JsonConvert.SerializeObject(response, _serializerSettings);
                return new OkObjectResult(result);
            }
            else
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(response.result));
            }
        }
    }
}
