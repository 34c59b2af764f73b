/*
 * Exposes unit data over authorized HTTP endpoints and hands each request to an injected UnitDal.
 * Every action first resolves the calling user from the request through AppState, then passes that
 * user and any request parameters to the matching UnitDal method. It maps a status of "ok" to a
 * 200 response and any other status to a 400 response, with the payload serialized to a JSON
 * string. The list endpoints return only the inner result, while the save, get and delete
 * endpoints return the whole response object.
 */
using ERPServer.DataAccess;
using ERPServer.Options;
using ImsPosLibraryCore.BusinessModels;
using ImsPosLibraryCore.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;



namespace ERPServer.Controllers
{
    public class UnitController : Controller
    {
        /// <summary>
        /// Every action calls this data access object, so it decides what each user may see or
        /// change.
        /// </summary>
        UnitDal _divCon;

        private AppState _appState { get; }
        /// <summary>
        /// Holds indented formatting for success bodies. Some error paths serialize without these
        /// settings, so their output is compact.
        /// </summary>
        private JsonSerializerSettings _serializerSettings;
        public UnitController(UnitDal divCon, AppState appState)
        {
            _divCon = divCon;
            _appState = appState;
            _serializerSettings = new JsonSerializerSettings { Formatting = Newtonsoft.Json.Formatting.Indented };
        }


        [HttpGet]
        [Authorize]
        [Route("api/getUnitList")]
        public async Task<IActionResult> GetUnitList()
        {
            // The user is resolved again on each request and passed to the data layer rather than
            // stored in the controller.
            ConnectingUser appUser = _appState.GetConnectingUser(this.Request);
            dynamic result = await _divCon.getUnitList(appUser);

            // result is dynamic, so a missing status member throws at runtime, and no handler here
            // catches it.
            if (result.status == "ok")
            {
                string jsonStr = JsonConvert.SerializeObject(result.result, _serializerSettings);
                return Ok(jsonStr);
            }
            else
            {
                return BadRequest(JsonConvert.SerializeObject(result.result, _serializerSettings));
            }
        }

        [HttpGet]
        [Authorize]
        [Route("api/getUnitPagedList")]
        public async Task<IActionResult> GetUnitPagedList([FromQuery] int currentPage, [FromQuery] int maxResultCount, [FromQuery] string sort, [FromQuery] string filters )
        {
            ConnectingUser appUser = _appState.GetConnectingUser(this.Request);
            // Paging, sort and filter values pass through unchanged, and the data layer interprets
            // them.
            dynamic result = await _divCon.getUnitPagedList(appUser,currentPage, maxResultCount, sort, filters);

            if (result.status == "ok")
            {
                string jsonStr = JsonConvert.SerializeObject(result.result, _serializerSettings);
                return Ok(jsonStr);
            }
            else
            {
                return BadRequest(JsonConvert.SerializeObject(result.result, _serializerSettings));
            }
        }



        [HttpPost]
        [Authorize]
        [Route("api/saveUnit")]
        public async Task<IActionResult> saveUnit([FromBody] FunctionRequest<Unit> param)
        {
            ConnectingUser appUser = _appState.GetConnectingUser(this.Request);
            FunctionResponse resp = await _divCon.saveUnit(appUser, param);

            if (resp.status == "ok")
            {
                // Serializes the full FunctionResponse including its status, unlike the list
                // endpoints, which send only the result.
                string jsonStr = JsonConvert.SerializeObject(resp, _serializerSettings);
                return Ok(jsonStr);
            }
            else
            {
                return BadRequest(JsonConvert.SerializeObject(resp));
            }
        }

        [HttpPost]
        [Authorize]
        [Route("api/getUnitMaster")]
        public async Task<IActionResult> getUnitMaster([FromBody] FunctionRequest<Unit> queryObj)
        {
            // Only this endpoint and deleteUnitMaster catch exceptions. They turn any exception
            // into a 400 response that carries only its message.
            try
            {
                ConnectingUser appUser = _appState.GetConnectingUser(this.Request);
                dynamic result = await _divCon.getUnitMaster(appUser, queryObj);

                if (result.status == "ok")
                {
                    string jsonStr = JsonConvert.SerializeObject(result, _serializerSettings);
                    return Ok(jsonStr);
                }
                else
                {
                    return BadRequest(JsonConvert.SerializeObject(result.result));
                }
            }
            catch (Exception ex)
            {
                return BadRequest(JsonConvert.SerializeObject(ex.Message));
            }
        }

        [HttpPost]
        [Authorize]
        [Route("api/deleteUnitMaster")]
        public async Task<IActionResult> deleteUnitMaster([FromBody] FunctionRequest<Unit> queryObj)
        {
            try
            {
                ConnectingUser appUser = _appState.GetConnectingUser(this.Request);
                // Follows the same request and response shape as getUnitMaster.
                dynamic result = await _divCon.deleteUnitMaster(appUser, queryObj);

                if (result.status == "ok")
                {
                    string jsonStr = JsonConvert.SerializeObject(result, _serializerSettings);
                    return Ok(jsonStr);
                }
                else
                {
                    return BadRequest(JsonConvert.SerializeObject(result.result));
                }
            }
            catch (Exception ex)
            {
                return BadRequest(JsonConvert.SerializeObject(ex.Message));
            }
        }
    }
}
