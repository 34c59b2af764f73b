/*
 * Exposes authorized HTTP endpoints for state records, each of which resolves the calling user
 * from the request through AppState, passes it with the query or body values to StateDAL, and maps
 * the returned status and result onto an HTTP response. The paged-list and TDS actions serialize
 * only the payload, while save and get serialize the whole response object. The active-list action
 * skips the status check and reports exceptions inside a 200 response.
 */
using ClosedXML.Excel;
using ERPServer.DataAccess;
using ERPServer.Models.DataTables;
using ERPServer.Options;
using ImsPosLibraryCore.Core;

using ImsPosLibraryCore.Models;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

using Microsoft.Extensions.Configuration;


using Newtonsoft.Json;

using System;
using System.Threading.Tasks;


namespace ERPServer.Controllers
{
    public class StateController : Controller
    {
        private StateDAL _StateCon;
        /// <summary>
        /// Shared by every action so that JSON bodies are produced as indented strings; passing a
        /// pre-serialized string to Ok or BadRequest sends that text as is instead of letting MVC
        /// format an object.
        /// </summary>
        private Newtonsoft.Json.JsonSerializerSettings _serializerSettings;

        /// <summary>
        /// Global application state
        /// </summary>
        private AppState _appState { get; }

        public StateController(StateDAL stCon, AppState appState)
        {
           
            _StateCon = stCon;
            _appState = appState;
            _serializerSettings = new JsonSerializerSettings
            {
                Formatting = Formatting.Indented
            };
        }

   

        [HttpGet]
        [Authorize]
        [Route("api/getAllStatePagedList")]
        public async Task<IActionResult> getStateList([FromQuery] int currentPage, [FromQuery] int maxResultCount, [FromQuery] string sort, [FromQuery] string filters)
        {
            // The user is resolved anew on each request and is the first argument of every
            // StateDAL call, so all data access is made on behalf of that caller.
            ConnectingUser _user = _appState.GetConnectingUser(Request);
            var result = await _StateCon.getStatePagedList(_user, currentPage, maxResultCount, sort, filters);
            // Only the exact string "ok" counts as success; any other status, including null,
            // produces a 400 with the serialized payload.
            if (result.status == "ok")
            {
                string json = JsonConvert.SerializeObject(result.result, _serializerSettings);
                return Ok(json);
            }
            else
            {
                return BadRequest(JsonConvert.SerializeObject(result.result, _serializerSettings));
            }
        }



        [HttpGet]
        [Authorize]
        [Route("api/getTDSDetails")]
        public async Task<IActionResult> getTDSDetails()
        {
            ConnectingUser _user = _appState.GetConnectingUser(Request);

            var result = await _StateCon.getTDSDetails(_user);
            if (result.status == "ok")
            {
                // Only the payload is serialized here, so clients receive the details without the
                // status wrapper.
                string json = JsonConvert.SerializeObject(result.result, _serializerSettings);
                return Ok(json);
            }
            else
            {
                return BadRequest(JsonConvert.SerializeObject(result.result, _serializerSettings));
            }
        }



        [HttpPost]
        [Authorize]
        [Route("api/saveState")]
        public async Task<IActionResult> saveState([FromBody] FunctionRequest<TState> param)
        {
            try
            {
                ConnectingUser _user = _appState.GetConnectingUser(Request);

                var result = await _StateCon.saveState(_user, param);
                if (result.status == "ok")
                {
                    // Unlike the list endpoints, the full response object including its status is
                    // serialized.
                    string json = JsonConvert.SerializeObject(result, _serializerSettings);
                    return Ok(json);
                }
                else
                {
                    // On failure the raw result object is handed to BadRequest without the
                    // indented serializer settings.
                    return BadRequest(result.result);
                }
            }
            catch (Exception ex)
            {
                // Exceptions from user lookup or the data layer become a 400 carrying only the
                // exception message.
                return BadRequest(ex.Message);
            }
        }



        [HttpPost]
        [Authorize]
        [Route("api/getState")]
        public async Task<IActionResult> getState([FromBody] TState param)
        {
            try
            {
                ConnectingUser _user = _appState.GetConnectingUser(Request);

                var result = await _StateCon.getState(_user, param);
                if (result.status == "ok")
                {
                    string json = JsonConvert.SerializeObject(result, _serializerSettings);
                    return Ok(json);
                }
                else
                {
                    return BadRequest(result.result);
                }
            }
            catch (Exception ex)
            {
                return BadRequest(ex.Message);
            }
        }

        [HttpGet]
        [Authorize]
        [Route("api/getActiveStateList")]
        public IActionResult getActiveStateList()
        {
            try
            {
                ConnectingUser _user = _appState.GetConnectingUser(Request);
                // This DAL call is synchronous and its result is returned as is, without
                // inspecting any status.
                var result = _StateCon.getActiveStateList(_user);
                return Ok(result);
            }
            catch (Exception ex)
            {
                // Failures are reported with HTTP 200 and status "error", so callers must check
                // the status field rather than the HTTP code.
                return Ok(new FunctionResponse { status = "error", result = "Error on controller on getting active sales area type." + "Error details:" + ex.Message });
            }
        }
    }
}
