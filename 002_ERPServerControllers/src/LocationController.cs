/*
 * Exposes authorized HTTP endpoints for saving, deleting and querying location records. Each
 * action resolves the calling user from the request through AppState, passes that user and the
 * request input to LocationDAL, and awaits a FunctionResponse. A status of "ok" becomes a 200
 * response carrying a pre-serialized JSON string, and any other status becomes a 400 carrying only
 * the serialized result field. The controller holds no state between requests apart from the
 * injected services and a shared serializer configuration.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Cors;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Caching.Memory;
using ERPServer.DataAccess;
using ImsPosLibraryCore.Models;
using ImsPosLibraryCore.BusinessModels;
using ImsPosLibraryCore.Core;
using Microsoft.AspNetCore.Authorization;

using Newtonsoft.Json;
using ERPServer.Options;


namespace ERPServer.Controllers
{
    public class LocationController : Controller
    {
        #region LOC
        private ERPServer.DataAccess.LocationDAL _locDAL;
        /// <summary>
        /// Shared by every success branch so that returned JSON is indented; most failure branches
        /// serialize without it.
        /// </summary>
        JsonSerializerSettings _serializerSettings;
        private AppState _appState { get; }


        /// <summary>
        /// Both dependencies come from dependency injection, and the serializer settings are built
        /// once per controller instance.
        /// </summary>
        public LocationController(ERPServer.DataAccess.LocationDAL LocationCon, AppState appState)
        {
            _locDAL = LocationCon;
            _appState = appState;
            _serializerSettings = new JsonSerializerSettings();
            _serializerSettings.Formatting = Newtonsoft.Json.Formatting.Indented;
        }

        [HttpPost, Authorize, Route("api/saveLocation")]
        public async Task<IActionResult> saveLocation([FromBody]FunctionRequest<ERPServer.DataAccess.Location> param)
        {

            // The user identity is taken from the current request and passed to each data-access
            // call, so the data layer receives the caller along with the input.
            ConnectingUser cu = _appState.GetConnectingUser(Request);
            var result = await _locDAL.saveLocation(cu, param);
            // Success is decided only by an exact "ok" status string; any other value, including a
            // different letter case, falls into the failure branch.
            if (result.status == "ok")
            {
                var jsondata = JsonConvert.SerializeObject(result, _serializerSettings);
                // The value is already a string, so the response body carries the JSON text that
                // was produced here.
                return new OkObjectResult(jsondata);
            }
            else
            {
                // On failure only the result payload is returned, not the status, so callers see
                // just the error detail.
                return new BadRequestObjectResult(JsonConvert.SerializeObject(result.result));
            }

        }

        [HttpPost, Authorize, Route("api/deleteLocation")]
        public async Task<IActionResult> deleteLocation([FromBody]dynamic deleteObj)
        {

            ConnectingUser cu = _appState.GetConnectingUser(Request);
            var result = await _locDAL.deleteLocation(cu, deleteObj);
            if (result.status == "ok")
            {
                var jsondata = JsonConvert.SerializeObject(result, _serializerSettings);
                return new OkObjectResult(jsondata);
            }
            else
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(result.result));
            }
        }

        [HttpGet, Authorize, Route("api/getLocationByName")]
        public async Task<IActionResult> getLocationByName([FromQuery] string name)
        {

            ConnectingUser cu = _appState.GetConnectingUser(Request);
            var result = await _locDAL.getLocationByName(cu, name);
            if (result.status == "ok")
            {
                var jsondata = JsonConvert.SerializeObject(result, _serializerSettings);
                return new OkObjectResult(jsondata);
            }
            else
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(result.result));
            }

        }


        /// <summary>
        /// Get location name list by type
        /// </summary>
        /// <returns></returns>
        [HttpGet, Authorize, Route("api/getLocationNameList/{TYPE}")]
        public async Task<IActionResult> getLocationNameList(string TYPE)
        {
            ConnectingUser cu = _appState.GetConnectingUser(Request);
            FunctionResponse fr = await _locDAL.getLocationNameList(cu, TYPE);

            if (fr.status == "ok")
            {
                var jsons = JsonConvert.SerializeObject(fr, _serializerSettings);
                return new OkObjectResult(jsons);
            }
            else
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(fr.result));
            }
        }

        /// <summary>
        /// Get Location group list
        /// </summary>
        /// <returns></returns>
        [HttpGet, Authorize, Route("api/getLocationGroupList")]
        public async Task<IActionResult> getLocationGroupList()
        {
            ConnectingUser cu = _appState.GetConnectingUser(Request);
            FunctionResponse fr = await _locDAL.getLocationGroupList(cu);

            if (fr.status == "ok")
            {
                // Unlike the other actions, success here returns only the group list held in
                // result, without the status wrapper.
                var jsons = JsonConvert.SerializeObject(fr.result, _serializerSettings);
                return new OkObjectResult(jsons);
            }
            else
            {
                // This is the only failure branch that serializes with the indented settings.
                return new BadRequestObjectResult(JsonConvert.SerializeObject(fr.result, _serializerSettings));
            }
        }
        #endregion




    }
}
