/*
 * Serves two authorized GET endpoints that return dashboard figures for a date, division and
 * fiscal year id. Each action gets the calling user from the request through the shared AppState
 * and passes it, with the query values, to DashBoardDAL. It then checks the status of the dynamic
 * result: "ok" gives a 200 response, and anything else gives a 400.
 */
using System.Threading.Tasks;
using ERPServer.DataAccess;
using ERPServer.Models;
using ERPServer.Options;
using ImsPosLibraryCore.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;

namespace ERPServer.Controllers
{
    public partial class DashBoardController : Controller
    {
        private DashBoardDAL _DashBoardDAL;
        private JsonSerializerSettings _serializerSettings;
        private AppState _appState { get; }
        public DashBoardController(DashBoardDAL dashBoardDAL, AppState appState)
        {
            _DashBoardDAL = dashBoardDAL;
            _appState = appState;
            // Both actions use these indented settings for their output.
            _serializerSettings = new JsonSerializerSettings()
            {
                Formatting = Formatting.Indented,
            };
        }
        [HttpGet]
        [Authorize]
        [Route("api/getDashBoardDebtorsCreditorsValue")]
        public async Task<IActionResult> getDashBoardDebtorsCreditorsValue([FromQuery] string date, [FromQuery] string div, [FromQuery] string fyid) {

            var ConnectingUser = _appState.GetConnectingUser(this.Request);
            dynamic result = await _DashBoardDAL.getDashBoardDebtorsCreditorsValue(ConnectingUser,date,div,fyid);
            // Because result is dynamic, status and result are looked up at runtime, and a missing
            // member throws instead of failing to compile.
            if (result.status == "ok")
            {
                // The payload is serialized here, so the body holds this JSON text.
                return new OkObjectResult(JsonConvert.SerializeObject(result.result, _serializerSettings));
            }
            else
            {
                // Any other status, null included, sends the same serialized payload with a 400.
                return new BadRequestObjectResult(JsonConvert.SerializeObject(result.result, _serializerSettings));
            }
        }
        [HttpGet]
        [Authorize]
        [Route("api/getDashBoardMainData")]
        public async Task<IActionResult> getDashBoardMainData([FromQuery] string date, [FromQuery] string div, [FromQuery] string fyid)
        {

            var ConnectingUser = _appState.GetConnectingUser(this.Request);
            dynamic result = await _DashBoardDAL.getDashBoardMainData(ConnectingUser, date, div,fyid);
            if (result.status == "ok")
            {
                return new OkObjectResult(JsonConvert.SerializeObject(result.result, _serializerSettings));
            }
            else
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(result.result, _serializerSettings));
            }
        }
    }
}
