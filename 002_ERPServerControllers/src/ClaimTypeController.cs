/*
 * Serves claim-type data over HTTP to authorized callers. Each action gets the calling user from
 * the request through the shared app state and passes it, with the request data, to the claim-type
 * data-access object. A reply whose status is "ok" becomes a 200 with indented JSON, and any other
 * reply becomes a 400. One set of serializer settings is built per controller instance and shared
 * by all actions.
 */
using ERPServer.DataAccess;
using ERPServer.Models;
using ERPServer.Options;
using Hangfire.Common;
using ImsPosLibraryCore.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using System;
using Newtonsoft.Json;
using System.Threading.Tasks;

namespace ERPServer.Controllers
{
    public class ClaimTypeController : Controller
    {
        private readonly ClaimTypeDAL _claimTypeDAL;
        private AppState _appState { get; }
        /// <summary>
        /// Indented output is applied to success bodies and to the list failures; the other failure
        /// paths serialize without these settings, so their JSON is compact.
        /// </summary>
        Newtonsoft.Json.JsonSerializerSettings _serializerSettings;

        public ClaimTypeController(ClaimTypeDAL claimTypeDAL, AppState appState)
        {
            _claimTypeDAL = claimTypeDAL;
            _appState = appState;
            _serializerSettings = new JsonSerializerSettings
            {
                Formatting = Newtonsoft.Json.Formatting.Indented
            };
        }

        #region OLD

        [HttpGet]
        [Authorize]
        [Route("api/getAllClaimTypeList")]
        public async Task<IActionResult> getAllClaimTypeList()
        {
            ConnectingUser connectingUser = _appState.GetConnectingUser(Request);
            // The reply is dynamic, so status and result are looked up at runtime, and this action
            // catches no exception if they are missing.
            dynamic result = await _claimTypeDAL.getClaimTypeList(connectingUser);
            if (result.status == "ok")
            {
                // Only the inner result payload is sent, without the status wrapper.
                var output = Newtonsoft.Json.JsonConvert.SerializeObject(result.result, _serializerSettings);
                return Ok(output);
            }
            else
                return BadRequest(Newtonsoft.Json.JsonConvert.SerializeObject(result.result, _serializerSettings));
        }

        [HttpGet]
        [Authorize]
        [Route("api/getAllClaimTypePagedList")]
        public async Task<IActionResult> getAllClaimTypePagedList(PagedQueryRequestDto query)
        {
            ConnectingUser connectingUser = _appState.GetConnectingUser(Request);
            dynamic result = await _claimTypeDAL.getClaimTypePagedList(connectingUser, query);
            if (result.status == "ok")
            {
                var output = Newtonsoft.Json.JsonConvert.SerializeObject(result.result, _serializerSettings);
                return Ok(output);
            }
            else
                return BadRequest(Newtonsoft.Json.JsonConvert.SerializeObject(result.result, _serializerSettings));
        }

        [Authorize]
        [HttpPost]
        [Route("api/getClaimType")]
        public async Task<IActionResult> getClaimType([FromBody] dynamic queryObj)
        {
            try
            {
                ConnectingUser connectingUser = _appState.GetConnectingUser(Request);
                // Because queryObj is dynamic, this call is dispatched at runtime and result is
                // dynamic despite var.
                var result = await _claimTypeDAL.getClaimType(connectingUser, queryObj);
                if (result.status == "ok")
                {
                    // Unlike the list actions, this sends the whole reply, status included.
                    var output = Newtonsoft.Json.JsonConvert.SerializeObject(result, _serializerSettings);
                    return Ok(output);
                }
                return BadRequest(Newtonsoft.Json.JsonConvert.SerializeObject(result.result));
            }
            catch (Exception ex)
            {
                // Any failure, including a runtime lookup of status, returns only the exception
                // message as a JSON string.
                return BadRequest(Newtonsoft.Json.JsonConvert.SerializeObject(ex.Message));
            }
        }

        [HttpPost]
        [Authorize]
        [Route("api/saveClaimType")]
        public async Task<IActionResult> saveClaimType([FromBody] FunctionRequest<ClaimTypeDto> param)
        {
            ConnectingUser connectingUser = _appState.GetConnectingUser(Request);
            // Here the reply is statically typed, so status and result are checked at compile
            // time.
            FunctionResponse result = await _claimTypeDAL.saveClaimType(connectingUser, param);

            if (result.status == "ok")
            {
                var output = Newtonsoft.Json.JsonConvert.SerializeObject(result, _serializerSettings);
                return Ok(output);
            }
            else
                return BadRequest(Newtonsoft.Json.JsonConvert.SerializeObject(result.result));
        }

        #endregion
    }
}
