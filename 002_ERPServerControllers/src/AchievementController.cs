/*
 * Exposes authorized HTTP endpoints that save, list, fetch, delete and export achievement records.
 * Each action gets the calling user from the request through AppState and passes it, with any
 * body, to AchievementDAL. The status field of the DAL result decides the reply: "ok" gives 200
 * and anything else gives 400. Export turns the first table of a returned DataSet into an .xlsx
 * download. JSON output uses indented settings built once in the constructor.
 */
using ClosedXML.Excel;
using ERPServer.DataAccess;
using ERPServer.Models.Dto;
using ERPServer.Options;
using ImsPosLibraryCore.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using System;
using System.Data;
using System.IO;
using System.Threading.Tasks;

namespace ERPServer.Controllers
{
    public class AchievementController : Controller
    {
        private AchievementDAL _achievementMasterCon;
        private AppState _appState { get; }

        /// <summary>
        /// Indented settings are shared by every success response, but several error branches
        /// serialize without them and so return compact JSON.
        /// </summary>
        private JsonSerializerSettings _serializerSettings;

        public AchievementController(AchievementDAL achievementMasterCon, AppState appState)
        {
            _achievementMasterCon = achievementMasterCon;
            _appState = appState;
            _serializerSettings = new JsonSerializerSettings
            {
                Formatting = Formatting.Indented
            };
        }

        [HttpPost]
        [Authorize]
        [Route("api/saveAchievement")]
        public async Task<IActionResult> saveAchievementMaster([FromBody] FunctionRequest<AchievementDto> param)
        {
            try
            {
                var connectingUser = _appState.GetConnectingUser(this.Request);
                var res = await _achievementMasterCon.saveAchievementMaster(connectingUser, param);
                if (res.status == "ok")
                {
                    // On success the whole result object, status included, is serialized, while
                    // the failure branch below returns only its result part.
                    var jsonString = JsonConvert.SerializeObject(res, _serializerSettings);
                    return Ok(jsonString);
                }
                else
                {
                    return BadRequest(JsonConvert.SerializeObject(res.result));
                }
            }
            catch (Exception ex)
            {
                // Any thrown exception is reduced to its message, serialized as a JSON string, and
                // returned as 400.
                return BadRequest(JsonConvert.SerializeObject(ex.Message));
            }
        }

        [HttpGet]
        [Authorize]
        [Route("api/getTargetList")]
        public async Task<IActionResult> getAllFreeQtyList()
        {
            // This action has no try/catch, so an exception here goes to the ASP.NET Core pipeline
            // instead of becoming a 400 with the message.
            var connectingUser = _appState.GetConnectingUser(this.Request);
            var res = await _achievementMasterCon.getTargetList(connectingUser);
            if (res.status == "ok")
            {
                // Unlike the save and fetch actions, only res.result is serialized here, not the
                // status wrapper.
                var jsonStr = JsonConvert.SerializeObject(res.result, _serializerSettings);
                return Ok(jsonStr);
            }
            else
                return BadRequest(JsonConvert.SerializeObject(res.result, _serializerSettings));
        }

        [HttpPost]
        [Authorize]
        [Route("api/getAchievementMaster")]
        public async Task<IActionResult> getFreeStockMaster([FromBody] dynamic queryObj)
        {
            try
            {
                var connectingUser = _appState.GetConnectingUser(this.Request);
                // Casting the dynamic body to object gives the argument a static type, so the DAL
                // call is bound at compile time instead of at run time.
                var res = await _achievementMasterCon.getAchievementMaster(connectingUser, (object)queryObj);
                if (res.status == "ok")
                {
                    var jsonStr = JsonConvert.SerializeObject(res, _serializerSettings);
                    return Ok(jsonStr);
                }
                else
                {
                    return BadRequest(JsonConvert.SerializeObject(res.result));
                }
            }
            catch (Exception ex)
            {
                return BadRequest(JsonConvert.SerializeObject(ex.Message));
            }
        }

        [Route("api/getAchievementExcel")]
        [HttpPost]
        [Authorize]
        public async Task<IActionResult> getAchievementExcel()
        {
            DataSet dataSet = new DataSet();
            var connectingUser = _appState.GetConnectingUser(this.Request);
            var res = await _achievementMasterCon.getAchievementExcel(connectingUser);
            if (res.status == "ok")
            {
                // Assumes the DAL put a DataSet in result; any other type throws
                // InvalidCastException, which nothing here catches.
                dataSet = (DataSet)res.result;
                XLWorkbook wb = new XLWorkbook();
                // Only the first table is exported, into a sheet named "header"; a DataSet with no
                // tables throws at this index.
                IXLWorksheet ws = wb.Worksheets.Add(dataSet.Tables[0], "header");
                var ms = new MemoryStream();
                wb.SaveAs(ms);
                // The stream is rewound after saving; otherwise the response would be read from
                // the end and the download would be empty.
                ms.Position = 0;
                return File(ms, "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet");
            }
            else
            {
                // On failure the whole result object is returned, not just its result part.
                return BadRequest(JsonConvert.SerializeObject(res, _serializerSettings));
            }
        }

        [Authorize]
        [HttpPost]
        [Route("api/deleteAchievementMaster")]
        public async Task<IActionResult> deleteAchievementMaster([FromBody] dynamic queryObj)
        {
            try
            {
                var connectingUser = _appState.GetConnectingUser(this.Request);
                // The untyped body goes to the DAL unchanged, so it decides which record the body
                // identifies.
                var res = await _achievementMasterCon.deleteAchievementMaster(connectingUser, (object)queryObj);
                if (res.status == "ok")
                {
                    var jsonStr = JsonConvert.SerializeObject(res, _serializerSettings);
                    return Ok(jsonStr);
                }
                else
                {
                    return BadRequest(JsonConvert.SerializeObject(res.result));
                }
            }
            catch (Exception ex)
            {
                return BadRequest(JsonConvert.SerializeObject(ex.Message));
            }
        }
    }
}
