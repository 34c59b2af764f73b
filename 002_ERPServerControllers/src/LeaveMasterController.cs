/*
 * Serves authorized HTTP endpoints that read headquarters, division and calendar data and save
 * calendar settings, all by delegating to LeaveMasterDAL. Each action gets the calling user from
 * the request through AppState, awaits the matching data-access call, and maps the returned
 * FunctionResponse to a response. A status of "ok" gives 200 with the payload as indented JSON;
 * any other status gives 400 with the result serialized the same way. Exceptions are caught inside
 * each action and returned as 400 carrying only the exception message. The serializer settings are
 * built once in the constructor and shared by every action.
 */
using ERPServer.DataAccess;
using ERPServer.Models;
using ERPServer.Options;
using ImsPosLibraryCore.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;

namespace ERPServer.Controllers
{
    
    /// <summary>
    /// Each action sets its own full route, so renaming one route leaves the others unchanged.
    /// </summary>
    public class LeaveMasterController : ControllerBase
    {
        private readonly LeaveMasterDAL _leaveMaster;
        private readonly AppState _appState;
        /// <summary>
        /// Include writes null properties explicitly, so clients receive every field even when it
        /// has no value.
        /// </summary>
        private JsonSerializerSettings _serializerSettings;
        public LeaveMasterController(LeaveMasterDAL leaveMaster, AppState appState)
        {
            this._leaveMaster = leaveMaster;
            this._appState = appState;
            _serializerSettings = new JsonSerializerSettings
            {
                Formatting = Formatting.Indented,
                NullValueHandling = NullValueHandling.Include
            };
        }

        [HttpGet]
        [Authorize]
        [Route("api/getAllHQ")]
        public async Task<IActionResult> GetAllHQ([FromQuery] int currentPage, [FromQuery] int maxResultCount, [FromQuery] string filter = null, [FromQuery] string sort = null)
        {
            try
            {
                // The resolved user is passed to every data-access call, so it decides whose data
                // the query sees.
                ConnectingUser connectingUser = _appState.GetConnectingUser(Request);
                FunctionResponse response = await _leaveMaster.GetAllHQ(connectingUser, currentPage, maxResultCount, filter, sort);
                // The comparison is exact and case-sensitive, so any other status value, including
                // null, is treated as a failure.
                if (response.status == "ok")
                {
                    return Ok(JsonConvert.SerializeObject(response.result, _serializerSettings));
                }
                else
                {
                    return BadRequest(JsonConvert.SerializeObject(response.result, _serializerSettings));
                }
            }
            catch (Exception exp)
            {
                // Only the message text goes back to the client; the exception type and stack
                // trace are dropped.
                return BadRequest(exp.Message);
            }
        }


        [HttpGet]
        [Authorize]
        [Route("api/getAllDivision")]
        public async Task<IActionResult> GetDivisionByHQ([FromQuery] string hq, [FromQuery] int currentPage, [FromQuery] int maxResultCount, [FromQuery] string filter = null, [FromQuery] string sort = null)
        {
            try
            {
                ConnectingUser connectingUser = _appState.GetConnectingUser(Request);
                FunctionResponse response = await _leaveMaster.GetDivisionByHQ(connectingUser, hq, currentPage, maxResultCount, filter, sort);
                if (response.status == "ok")
                {
                    return Ok(JsonConvert.SerializeObject(response.result, _serializerSettings));
                }
                else
                {
                    return BadRequest(JsonConvert.SerializeObject(response.result, _serializerSettings));
                }
            }
            catch (Exception exp)
            {
                return BadRequest(exp.Message);
            }
        }


        [HttpGet]
        [Authorize]
        [Route("api/get-all-calender")]
        public async Task<IActionResult> GetAllCalenderData([FromQuery] string phiscalId)
        {
            try
            {
                ConnectingUser connectingUser = _appState.GetConnectingUser(Request);
                FunctionResponse response = await _leaveMaster.getAllSetCalender(connectingUser, phiscalId);
                if (response.status == "ok")
                {
                    return Ok(JsonConvert.SerializeObject(response.result, _serializerSettings));
                }
                else
                {
                    return BadRequest(JsonConvert.SerializeObject(response.result, _serializerSettings));
                }
            }
            catch (Exception exp)
            {
                return BadRequest(exp.Message);
            }
        }

        [HttpGet]
        [Authorize]
        [Route("api/get-calender-month")]
        public async Task<IActionResult> GetAllCalenderData([FromQuery] string levelId, [FromQuery] string phiscalId, [FromQuery] int month, [FromQuery] int year)
        {
            try
            {
                ConnectingUser connectingUser = _appState.GetConnectingUser(Request);
                FunctionResponse response = await _leaveMaster.getSetCalenderByMonth(connectingUser, levelId, phiscalId, month, year);
                if (response.status == "ok")
                {
                    return Ok(JsonConvert.SerializeObject(response.result, _serializerSettings));
                }
                else
                {
                    return BadRequest(JsonConvert.SerializeObject(response.result, _serializerSettings));
                }
            }
            catch (Exception exp)
            {
                return BadRequest(exp.Message);
            }
        }

        [HttpPost]
        [Authorize]
        [Route("api/save-calender-valretec")]
        public async Task<IActionResult> SaveCalenderValretec([FromBody] LeaveMasterCalenderDto.SaveCalenderMaster saveCalenderMaster)
        {
            try
            {
                ConnectingUser connectingUser = _appState.GetConnectingUser(Request);
                // This check runs after the user is resolved, so an empty body still requires a
                // resolvable user; a null body returns 400 before any save is attempted.
                if(saveCalenderMaster == null)
                {
                    return BadRequest("Payload is empty");
                }
                // The mode, HQ list, distributor list and calendar entries are unpacked from the
                // payload and passed to the save as separate arguments.
                FunctionResponse response = await _leaveMaster.SaveDMSCalender(connectingUser, saveCalenderMaster.mode, saveCalenderMaster.hqList, saveCalenderMaster.distributorList, saveCalenderMaster.leaveMasterCalenders);
                if (response.status == "ok")
                {
                    // On success this action serializes the whole FunctionResponse, status
                    // included, whereas on failure it serializes only the result.
                    return Ok(JsonConvert.SerializeObject(response, _serializerSettings));
                }
                else
                {
                    return BadRequest(JsonConvert.SerializeObject(response.result, _serializerSettings));
                }
            }
            catch (Exception exp)
            {
                return BadRequest(exp.Message);
            }
        }
    }
}
