/*
 * Exposes four authorized HTTP endpoints for day-close work: saving day-close info, checking a
 * given date, disabling transaction sync and fetching a transaction sync report. Each action
 * resolves the caller with AppState.GetConnectingUser from the current request and passes that
 * user to the matching DayCloseDAL method. It then maps the returned FunctionResponse status of
 * "ok" to 200 and anything else to 400. The body shapes differ per action: one wraps the whole
 * response, some serialize all of it, and others send only its result. Any exception becomes a 400
 * whose body is the exception message serialized as a JSON string.
 */
using ERPServer.DataAccess;
using ERPServer.Models;
using ERPServer.Options;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;
using ImsPosLibraryCore.Models;
using Microsoft.AspNetCore.Authorization;
using ImsPosLibraryCore.Core;
using ImsPosLibraryCore.BusinessModels;

namespace ERPServer.Controllers
{
    public class DayCloseController : Controller
    {
        private AppState _appState { get; }
        /// <summary>
        /// Indented formatting used by the actions that pre-serialize their response into text;
        /// saveDayCloseInfo returns objects instead and does not use it.
        /// </summary>
        private JsonSerializerSettings _serializerSettings;
        private DayCloseDAL _dayCloseDAL;
        private IInitialDal _initialDal;
        public DayCloseController(AppState appState, DayCloseDAL dayCloseDAL, IInitialDal initialDAL)
        {
            _appState = appState;
            _dayCloseDAL = dayCloseDAL;
            _initialDal = initialDAL;
            _serializerSettings = new JsonSerializerSettings()
            {
                Formatting = Formatting.Indented
            };
        }
        [HttpPost]
        [Authorize]
        [Route("api/saveDayCloseInfo")]
        public async Task<IActionResult> saveDayCloseInfo()
        {
            try
            {
                ConnectingUser user = _appState.GetConnectingUser(Request);

                // The DAL's response is nested whole as the result of a new FunctionResponse, so
                // the client sees an outer status plus the inner one. The object is formatted by
                // the framework, not by _serializerSettings.
                FunctionResponse functionResponse = await _dayCloseDAL.saveDayCloseInfo(user);
                if(functionResponse.status == "ok")
                {
                    return Ok(new FunctionResponse { status = "ok", result = functionResponse });
                }
                else
                {
                    return BadRequest(new FunctionResponse { status = "error", result = functionResponse });
                }
            }
            catch (Exception ex)
            {
                // The message is JSON-serialized, so the 400 body is a quoted string: a message
                // Timeout is sent as "Timeout" with the quotes included.
                return BadRequest(JsonConvert.SerializeObject(ex.Message));
            }
        }

        [HttpGet]
        [Authorize]
        [Route("api/checkDayClose")]
        public async Task<IActionResult> checkDayClose(string date)
        {
            try
            {
                ConnectingUser user = _appState.GetConnectingUser(Request);

                // date is bound by name from the request as raw text and handed to the DAL
                // unparsed; no format check happens in this action.
                FunctionResponse functionResponse = await _dayCloseDAL.checkDayClose(user, date);
                if (functionResponse.status == "ok")
                {
                    // Both branches send the full response as indented JSON text, so a client sees
                    // the same shape on 200 and on 400.
                    var data = JsonConvert.SerializeObject(functionResponse, _serializerSettings);
                    return Ok(data);
                }
                else
                {
                    return BadRequest(JsonConvert.SerializeObject(functionResponse, _serializerSettings));
                }
            }
            catch (Exception ex)
            {
                return BadRequest(JsonConvert.SerializeObject(ex.Message));
            }
        }
        
        [HttpGet]
        [Authorize]
        [Route("api/disableTransactionSync")]
        public async Task<IActionResult> disableTransactionSync() 
        {
            try
            {
                ConnectingUser user = _appState.GetConnectingUser(Request);

                FunctionResponse functionResponse = await _dayCloseDAL.disableTransactionSync(user);
                if (functionResponse.status == "ok")
                {
                    var data = JsonConvert.SerializeObject(functionResponse, _serializerSettings);
                    return Ok(data);
                }
                else
                {
                    // Unlike checkDayClose, a failure sends only result, compactly serialized,
                    // without the status field.
                    return BadRequest(JsonConvert.SerializeObject(functionResponse.result));
                }

            }
            catch (Exception ex)
            {
                return BadRequest(JsonConvert.SerializeObject(ex.Message));
            }
        }

        [HttpGet]
        [Authorize]
        [Route("api/getTransactionSyncReport")]
        public async Task<IActionResult> getSyncReport()
        {
            try
            {
                ConnectingUser user = _appState.GetConnectingUser(Request);

                FunctionResponse functionResponse = await _dayCloseDAL.getTransactionSyncReport(user);
                if (functionResponse.status == "ok")
                {
                    var data = JsonConvert.SerializeObject(functionResponse, _serializerSettings);
                    return Ok(data);
                }
                else
                {
                    return BadRequest(JsonConvert.SerializeObject(functionResponse.result));
                }
            }
            catch (Exception ex)
            {
                return BadRequest(JsonConvert.SerializeObject(ex.Message));
            }
        }
    }
}
