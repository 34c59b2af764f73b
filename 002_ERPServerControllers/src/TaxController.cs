/*
 * Exposes authorized HTTP endpoints that each resolve the calling user from the request through
 * AppState, forward to a matching TaxDAL method, and turn the returned FunctionResponse into a 200
 * or 400 result. Every action treats a status of exactly "ok" as success. On success most actions
 * serialize the whole response object, while the three paged-list actions serialize only
 * response.result. On failure every action serializes only response.result. The controller keeps
 * no per-request state beyond the injected data layer, AppState and one shared serializer settings
 * instance.
 */
using ERPServer.DataAccess;
using ERPServer.Models;
using ERPServer.Models.Dto;
using ERPServer.Options;
using ImsPosLibraryCore.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;

namespace ERPServer.Controllers
{
    public class TaxController : Controller
    {
        /// <summary>
        /// Data layer that every action calls; each of its methods returns a response carrying a
        /// status string and a result payload.
        /// </summary>
        private TaxDAL _TaxCon;
        /// <summary>
        /// Built once in the constructor and reused by all actions. It is used for success payloads
        /// and for error payloads of the paged-list actions.
        /// </summary>
        private JsonSerializerSettings _serializerSettings;
        /// <summary>
        /// Getter-only, so it can only be assigned in the constructor; it supplies the per-request
        /// connecting user.
        /// </summary>
        private AppState _appState { get; }
        /// <summary>
        /// ASP.NET Core's dependency injection supplies both arguments when it creates the
        /// controller for a request.
        /// </summary>
        public TaxController(TaxDAL taxCon, AppState appState)
        {
            _TaxCon = taxCon;
            _appState = appState;

            _serializerSettings = new JsonSerializerSettings()
            {
                Formatting = Newtonsoft.Json.Formatting.Indented
            };
        }

        [HttpPost]
        [Authorize]
        [Route("api/saveTax")]
        public async Task<IActionResult> saveTax([FromBody] GenericBody<Tax> param)
        {
            // The user is derived from the incoming Request and passed into every data-layer call.
            ConnectingUser connectingUser = _appState.GetConnectingUser(Request);
            FunctionResponse response = await _TaxCon.saveTax(connectingUser, param);

            // The ordinal, case-sensitive string comparison sends any other value, including null
            // or "OK", to BadRequest.
            if (response.status == "ok")
            {
                // The whole response object is serialized, so the client receives status together
                // with result. Ok receives an already-serialized string rather than an object.
                var Result = JsonConvert.SerializeObject(response, _serializerSettings);
                return Ok(Result);
            }
            else
            {
                // Only the result is returned on failure, and it uses default settings, so it is
                // not indented.
                return BadRequest(JsonConvert.SerializeObject(response.result));
            }
        }

        [HttpPost]
        [Authorize]
        [Route("api/getTaxfromMCODE")]
        public async Task<IActionResult> getTaxfromMCODE([FromBody] GenericBody<Tax> param)
        {
            ConnectingUser connectingUser = _appState.GetConnectingUser(Request);
            // The body type is the same GenericBody<Tax> as saveTax; only the data-layer method
            // differs.
            FunctionResponse response = await _TaxCon.getTaxFromMCODE(connectingUser, param);

            if (response.status == "ok")
            {
                var Result = JsonConvert.SerializeObject(response, _serializerSettings);
                return Ok(Result);
            }
            else
            {
                return BadRequest(JsonConvert.SerializeObject(response.result));
            }
        }

        [HttpGet]
        [Authorize]
        [Route("api/getAllTAXPagedList")]
        public async Task<IActionResult> getBranchList(
                [FromQuery]int currentPage,
                [FromQuery]int maxResultCount,
                [FromQuery]string sort,
                [FromQuery]string filters)
        {
            ConnectingUser connectingUser = _appState.GetConnectingUser(Request);
            var response = await _TaxCon.getTaxPagedList(connectingUser, currentPage, maxResultCount, sort, filters);
            if (response.status == "ok")
            {
                // Only the payload is returned here, not the status wrapper that the non-paged
                // actions include.
                var Result = JsonConvert.SerializeObject(response.result, _serializerSettings);
                return Ok(Result);
            }
            else
            {
                // Unlike the non-paged actions, the error payload here is serialized with the
                // indented settings.
                return BadRequest(JsonConvert.SerializeObject(response.result, _serializerSettings));
            }
        }

        [HttpGet]
        [Authorize]
        [Route("api/getStates")]
        public async Task<IActionResult> getStates()
        {
            ConnectingUser connectingUser = _appState.GetConnectingUser(Request);
            var response = await _TaxCon.getStates(connectingUser);
            if (response.status == "ok")
            {
                var Result = JsonConvert.SerializeObject(response, _serializerSettings);
                return Ok(Result);
            }
            else
            {
                return BadRequest(JsonConvert.SerializeObject(response.result));
            }
        }
        [HttpGet]
        [Authorize]
        [Route("api/getStatesPagedList")]
        public async Task<IActionResult> getStatesPagedList(PagedQueryRequestDto query)
        {
            ConnectingUser connectingUser = _appState.GetConnectingUser(Request);
            // The four paging fields are unpacked so the data layer receives the same argument
            // shape as getTaxPagedList.
            var response = await _TaxCon.getStatesPagedList(connectingUser, query.currentPage, query.maxResultCount, query.sort, query.filters);
            if (response.status == "ok")
            {
                var Result = JsonConvert.SerializeObject(response.result, _serializerSettings);
                return Ok(Result);
            }
            else
            {
                return BadRequest(JsonConvert.SerializeObject(response.result, _serializerSettings));
            }
        }

        [HttpGet]
        [Authorize]
        [Route("api/getSapPagedList")]
        public async Task<IActionResult> getSapPagedList(PagedQueryRequestDto query)
        {
            ConnectingUser connectingUser = _appState.GetConnectingUser(Request);
            // Uses the same paging contract and the same result-only success body as
            // getStatesPagedList.
            var response = await _TaxCon.getSapPagedList(connectingUser, query.currentPage, query.maxResultCount, query.sort, query.filters);
            if (response.status == "ok")
            {
                var Result = JsonConvert.SerializeObject(response.result, _serializerSettings);
                return Ok(Result);
            }
            else
            {
                return BadRequest(JsonConvert.SerializeObject(response.result, _serializerSettings));
            }
        }

        [HttpGet]
        [Authorize]
        [Route("api/getPCL")]
        public async Task<IActionResult> PCLList()
        {
            ConnectingUser connectingUser = _appState.GetConnectingUser(Request);
            FunctionResponse response = await _TaxCon.getPCL(connectingUser);

            if (response.status == "ok")
            {
                var Result = JsonConvert.SerializeObject(response, _serializerSettings);
                return Ok(Result);
            }
            else
            {
                return BadRequest(JsonConvert.SerializeObject(response.result));
            }
        }

        [HttpGet]
        [Authorize]
        [Route("api/getDistrict")]
        public async Task<IActionResult> getDistrict([FromQuery] string statecode)
        {
            ConnectingUser connectingUser = _appState.GetConnectingUser(Request);
            FunctionResponse response = await _TaxCon.getDistrict(connectingUser, statecode);

            if (response.status == "ok")
            {
                var Result = JsonConvert.SerializeObject(response, _serializerSettings);
                return Ok(Result);
            }
            else
            {
                return BadRequest(JsonConvert.SerializeObject(response.result));
            }
        }

        [HttpGet]
        [Authorize]
        [Route("api/getMunicipality/{DistrictId}")]
        public async Task<IActionResult> getMunicipality([FromRoute]int DistrictId)
        {
            ConnectingUser connectingUser = _appState.GetConnectingUser(Request);
            // The int argument selects the data layer's int overload of getMunicipality.
            FunctionResponse response = await _TaxCon.getMunicipality(connectingUser, DistrictId);

            if (response.status == "ok")
            {
                var Result = JsonConvert.SerializeObject(response, _serializerSettings);
                return Ok(Result);
            }
            else
            {
                return BadRequest(JsonConvert.SerializeObject(response.result));
            }
        }

        [HttpGet]
        [Authorize]
        [Route("api/getUsersFromLog")]
        public async Task<IActionResult> getUsersFromLog()
        {
            ConnectingUser connectingUser = _appState.GetConnectingUser(Request);
            FunctionResponse response = await _TaxCon.getUsersFromLog(connectingUser);

            if (response.status == "ok")
            {
                var Result = JsonConvert.SerializeObject(response, _serializerSettings);
                return Ok(Result);
            }
            else
            {
                return BadRequest(JsonConvert.SerializeObject(response.result));
            }
        }

        [HttpGet]
        [Authorize]
        [Route("api/getFormNameFromLog")]
        public async Task<IActionResult> getFormNameFromLog([FromQuery] string userID)
        {
            ConnectingUser connectingUser = _appState.GetConnectingUser(Request);
            FunctionResponse response = await _TaxCon.getFormNameFromLog(connectingUser, userID);

            if (response.status == "ok")
            {
                var Result = JsonConvert.SerializeObject(response, _serializerSettings);
                return Ok(Result);
            }
            else
            {
                return BadRequest(JsonConvert.SerializeObject(response.result));
            }
        }

        [HttpGet]
        [Authorize]
        [Route("api/getHostNameFromLog")]
        public async Task<IActionResult> getHostNameFromLog([FromQuery] string userID)
        {
            ConnectingUser connectingUser = _appState.GetConnectingUser(Request);
            // Same user filter as getFormNameFromLog, applied to host names recorded in the log.
            FunctionResponse response = await _TaxCon.getHostNameFromLog(connectingUser, userID);

            if (response.status == "ok")
            {
                var Result = JsonConvert.SerializeObject(response, _serializerSettings);
                return Ok(Result);
            }
            else
            {
                return BadRequest(JsonConvert.SerializeObject(response.result));
            }
        }

        [HttpGet]
        [Authorize]
        [Route("api/getActionFromLog")]
        public async Task<IActionResult> getActionFromLog([FromQuery] string userID)
        {
            ConnectingUser connectingUser = _appState.GetConnectingUser(Request);
            // Same user filter again, applied to the actions recorded in the log.
            FunctionResponse response = await _TaxCon.getActionFromLog(connectingUser, userID);

            if (response.status == "ok")
            {
                var Result = JsonConvert.SerializeObject(response, _serializerSettings);
                return Ok(Result);
            }
            else
            {
                return BadRequest(JsonConvert.SerializeObject(response.result));
            }
        }

        [HttpGet]
        [Authorize]
        [Route("api/getMunicipality")]
        public async Task<IActionResult> getMunicipality([FromQuery] string district_id)
        {
            ConnectingUser connectingUser = _appState.GetConnectingUser(Request);
            // The district id stays a string here, so the data layer's string overload is chosen.
            // The value is null when the query key is missing.
            FunctionResponse response = await _TaxCon.getMunicipality(connectingUser, district_id);

            if (response.status == "ok")
            {
                var Result = JsonConvert.SerializeObject(response, _serializerSettings);
                return Ok(Result);
            }
            else
            {
                return BadRequest(JsonConvert.SerializeObject(response.result));
            }
        }


    }
}
