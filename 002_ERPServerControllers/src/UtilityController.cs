/*
 * Exposes authorized HTTP endpoints for transporters, distributors, verticals, customer-item
 * mappings and purchase-order lists and deliveries, each a thin pass-through to UtilityDAL. Every
 * action first resolves the calling user from the request through AppState, hands that user plus
 * the request data to one DAL method, then branches on the returned status string. A status of
 * "ok" yields a 200 response and anything else a 400 response. In both cases the body is a string
 * that the controller has already serialized with Newtonsoft.Json.
 */
using ERPServer.DataAccess;
using ERPServer.Models;
using ERPServer.Models.Dto;
using ERPServer.Options;
using ImsPosLibraryCore.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;

namespace ERPServer.Controllers
{
    /// <summary>
    /// Injected with UtilityDAL and AppState; holds no per-request state besides what each action
    /// reads from its own request.
    /// </summary>
    public class UtilityController : Controller
    {
        /// <summary>
        /// The only data source used by the actions; each call receives the resolved
        /// ConnectingUser.
        /// </summary>
        UtilityDAL _utilityDAL = null;
        /// <summary>
        /// Shared by the success paths so their JSON is indented; several error paths serialize
        /// without it and produce compact JSON.
        /// </summary>
        private JsonSerializerSettings _serializerSettings;
        private AppState _appState { get; }
        public UtilityController(UtilityDAL utilityDalCon, AppState appState)
        {
            _utilityDAL = utilityDalCon;
            _appState = appState;
            // Built once per controller instance, and every action reuses it.
            _serializerSettings = new JsonSerializerSettings()
            {
                Formatting = Formatting.Indented
            };
        }

        /// <summary>
        /// Paging values arrive on the query string through PagedQueryRequestDto because this is a
        /// GET with no body.
        /// </summary>
        [HttpGet]
        [Authorize]
        [Route("api/getAllTransporterPagedList")]
        public async Task<IActionResult> getAllTransporterPagedList(PagedQueryRequestDto query)
        {
            // Resolves the user before the DAL call so the DAL works in that user's context.
            ConnectingUser connectingUser = _appState.GetConnectingUser(this.Request);

            var response = await _utilityDAL.getAllTransporter(connectingUser, query.currentPage, query.maxResultCount, query.sort, query.filters);

            // Only the exact lowercase status "ok" counts as success; any other value, including
            // null, goes to the 400 branch.
            if (response.status == "ok")
            {
                // Only the result payload is returned here, not the status wrapper, unlike
                // getTransporter and the save endpoints.
                var response_message = JsonConvert.SerializeObject(response.result, _serializerSettings);
                return new OkObjectResult(response_message);
            }
            else
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(response.result, _serializerSettings));
            }
        }

        /// <summary>
        /// Accepts an untyped JSON body, so its shape is checked only inside the DAL call.
        /// </summary>
        [Authorize]
        [HttpPost]
        [Route("api/getTransporter")]
        public async Task<IActionResult> getTransporter([FromBody] dynamic queryObj)
        {
            // The only action that catches exceptions; a thrown error becomes a 400 whose body is
            // just the exception message as a JSON string.
            try
            {
                ConnectingUser connectingUser = _appState.GetConnectingUser(this.Request);
                var response = await _utilityDAL.getTransporter(connectingUser, queryObj);

                if (response.status == "ok")
                {
                    // Serializes the whole response object, status included, so clients read the
                    // data under its result member.
                    var response_message = JsonConvert.SerializeObject(response, _serializerSettings);
                    return new OkObjectResult(response_message);
                }
                else
                {
                    // This error body is compact, unlike the indented error body in the paged list
                    // actions.
                    return new BadRequestObjectResult(JsonConvert.SerializeObject(response.result));
                }
            }
            catch (Exception ex)
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(ex.Message));
            }
        }

        /// <summary>
        /// The body must deserialize into FunctionRequest&lt;UtilityDto&gt;; a malformed body
        /// leaves param null and still reaches the DAL.
        /// </summary>
        [HttpPost]
        [Authorize]
        [Route("api/saveTransporter")]
        public async Task<IActionResult> saveTransporter([FromBody] FunctionRequest<UtilityDto> param)
        {
            
                // Any exception from here on is not caught in this action.
                ConnectingUser connectingUser = _appState.GetConnectingUser(this.Request);
                var response = await _utilityDAL.saveTransporter(connectingUser, param);

                if (response.status == "ok")
                {
                    var response_message = JsonConvert.SerializeObject(response, _serializerSettings);
                    return new OkObjectResult(response_message);
                }
                else
                {
                    return new BadRequestObjectResult(JsonConvert.SerializeObject(response.result));
                }
      
        }

        /// <summary>
        /// Mirrors getAllTransporterPagedList, including indented output on both branches, but
        /// calls the distributor paged query.
        /// </summary>
        [HttpGet]
        [Authorize]
        [Route("api/getDistributorPagedList")]
        public async Task<IActionResult> getDistributorPagedList(PagedQueryRequestDto query)
        {
            ConnectingUser connectingUser = _appState.GetConnectingUser(this.Request);

            var response = await _utilityDAL.getDistributorPagedList(connectingUser, query.currentPage, query.maxResultCount, query.sort, query.filters);

            if (response.status == "ok")
            {
                var response_message = JsonConvert.SerializeObject(response.result, _serializerSettings);
                return new OkObjectResult(response_message);
            }
            else
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(response.result, _serializerSettings));
            }
        }

        /// <summary>
        /// Takes no input besides the calling user; the verticals returned depend on the DAL and
        /// that user.
        /// </summary>
        [HttpGet]
        [Authorize]
        [Route("api/getVerticals")]
        public async Task<IActionResult> getVerticals()
        {
            ConnectingUser connectingUser = _appState.GetConnectingUser(this.Request);

            var response = await _utilityDAL.getVerticals(connectingUser);

            if (response.status == "ok")
            {
                var response_message = JsonConvert.SerializeObject(response.result, _serializerSettings);
                return new OkObjectResult(response_message);
            }
            else
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(response.result));
            }
        }

        /// <summary>
        /// The untyped body is forwarded unchanged as the query for the mapping lookup.
        /// </summary>
        [HttpPost]
        [Authorize]
        [Route("api/getCustomerItemMappingForDistributor")]
        public async Task<IActionResult> getCustomerItemMappingForDistributor([FromBody] dynamic queryObj)
        {
            ConnectingUser connectingUser = _appState.GetConnectingUser(this.Request);
            var response = await _utilityDAL.getCustomerItemMappingForDistributor(connectingUser, queryObj);

            if (response.status == "ok")
            {
                var response_message = JsonConvert.SerializeObject(response.result, _serializerSettings);
                return new OkObjectResult(response_message);
            }
            else
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(response.result));
            }
        }

        /// <summary>
        /// Returns the full response wrapper on success, so the caller sees the status along with
        /// the saved result.
        /// </summary>
        [HttpPost]
        [Authorize]
        [Route("api/SaveCustomerItemMapping")]
        public async Task<IActionResult> SaveCustomerItemMapping([FromBody] dynamic saveObj)
        {
            ConnectingUser connectingUser = _appState.GetConnectingUser(this.Request);
            var response = await _utilityDAL.SaveCustomerItemMapping(connectingUser, saveObj);

            if (response.status == "ok")
            {
                var response_message = JsonConvert.SerializeObject(response, _serializerSettings);
                return new OkObjectResult(response_message);
            }
            else
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(response.result));
            }
        }

        /// <summary>
        /// Two inputs: paging and sort come from route, query or form values into
        /// PagedQueryRequestDto, and the JSON body supplies a separate untyped filter object.
        /// </summary>
        [HttpPost]
        [Authorize]
        [Route("api/getPoList")]
        public async Task<IActionResult> getPoList(PagedQueryRequestDto query, [FromBody] dynamic filterObj)
        {
            ConnectingUser connectingUser = _appState.GetConnectingUser(this.Request);
            // The body filter comes before the paging arguments here, unlike the GET paged lists,
            // which pass only the query string filters.
            var response = await _utilityDAL.getPoList(connectingUser, filterObj, query.currentPage, query.maxResultCount, query.sort, query.filters);

            if (response.status == "ok")
            {
                var response_message = JsonConvert.SerializeObject(response, _serializerSettings);
                return new OkObjectResult(response_message);
            }
            else
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(response.result));
            }
        }

        /// <summary>
        /// The body is a JSON array of voucher numbers, for example ["V1","V2"]; an empty array is
        /// still passed to the DAL.
        /// </summary>
        [HttpPost]
        [Authorize]
        [Route("api/savepodelivery")]
        public async Task<IActionResult> savepodelivery([FromBody] List<string> vchrnos)
        {
            ConnectingUser connectingUser = _appState.GetConnectingUser(this.Request);
            // The whole list goes to the DAL in one call, so one status covers all the given
            // voucher numbers.
            var response = await _utilityDAL.savepodelivery(connectingUser, vchrnos);

            if (response.status == "ok")
            {
                var response_message = JsonConvert.SerializeObject(response, _serializerSettings);
                return new OkObjectResult(response_message);
            }
            else
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(response.result));
            }
        }
    }

}
