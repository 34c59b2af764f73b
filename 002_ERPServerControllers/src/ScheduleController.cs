/*
 * Exposes three authorized schedule endpoints that each resolve the calling user from the request
 * through AppState and pass it with the request data to ScheduleDAL. Each endpoint checks the DAL
 * response status and serializes to JSON text itself before returning it. A status of "ok" gives
 * 200, anything else gives 400 carrying only the response's result. Success bodies are indented,
 * and error bodies are compact.
 */
using ERPServer.DataAccess;
using ERPServer.Models;
using ERPServer.Options;
using ImsPosLibraryCore.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;
using static System.Net.Mime.MediaTypeNames;

namespace ERPServer.Controllers
{
    public class ScheduleController : Controller
    {
        private readonly ScheduleDAL _SchCon;
        /// <summary>
        /// Set once in the constructor and used only on success paths; error bodies are serialized
        /// without these settings.
        /// </summary>
        private JsonSerializerSettings _serializerSettings;
        private AppState _appState { get; }


        public ScheduleController(ScheduleDAL SchCon, AppState appState)
        {
            _SchCon = SchCon;
            _appState = appState;
            _serializerSettings = new JsonSerializerSettings
            {
                Formatting = Newtonsoft.Json.Formatting.Indented
            };
        }
        [Authorize]
        [HttpPost]
        [Route("api/saveschedule")]
        public async Task<IActionResult> saveschedule([FromBody] FunctionRequest<DiscountScheme> param)
        {
            // Every DAL call receives this user as its first argument, so the data access works
            // per caller.
            ConnectingUser conUser = _appState.GetConnectingUser(this.Request);
            var resutl = await _SchCon.saveSchedule(conUser, param);
            // Only the exact string "ok" counts as success; any other status, including null,
            // becomes a 400.
            if (resutl.status == "ok")
            {
                // Sends the whole DAL response including status, whereas getAllSchedule sends only
                // its result.
                var result = JsonConvert.SerializeObject(resutl, _serializerSettings);
                return Ok(result);
            }
            else
            {
                var result = JsonConvert.SerializeObject(resutl.result);
                return BadRequest(result);
            }
        }
        [Authorize]
        [HttpGet]
        [Route("api/getSchedule")]
        public async Task<IActionResult> getAllSchedule()
        {
            ConnectingUser conUser = _appState.GetConnectingUser(this.Request);
            var resutl = _SchCon.getAllSchedule(conUser);
            if (resutl.status == "ok")
            {
                var result = JsonConvert.SerializeObject(resutl.result, _serializerSettings);
                return Ok(result);
            }
            else
            {
                var result = JsonConvert.SerializeObject(resutl.result);
                return BadRequest(result);
            }
        }
        [Authorize]
        [HttpPost]
        [Route("api/getScheduleEdit")]
        public IActionResult getWarehouse([FromBody] dynamic queryObj)
        {
            try
            {
                ConnectingUser conUser = _appState.GetConnectingUser(this.Request);
                // Because queryObj is dynamic, this DAL call and the resulting status check are
                // bound at runtime.
                var resutl = _SchCon.getScheduleEdit(conUser, queryObj);
                if (resutl.status == "ok")
                {
                    var result = JsonConvert.SerializeObject(resutl, _serializerSettings);
                    return Ok(result);
                }
                else
                {
                    var result = JsonConvert.SerializeObject(resutl.result);
                    return BadRequest(result);
                }
            }
            catch (Exception er)
            {
                // Only this endpoint catches exceptions, including runtime binding failures,
                // returning just the message as a JSON string.
                return BadRequest(JsonConvert.SerializeObject(er.Message));
            }
        }
    }
}
