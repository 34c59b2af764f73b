/*
 * Exposes three authorized HTTP endpoints that save and read merchandiser records. Each one
 * resolves the calling user from the request through AppState and passes that user, with any
 * request data, to MercendizerDAL. Each action awaits the data call and checks its status field.
 * When the status equals "ok" it returns 200 with the payload; otherwise it returns 400 with the
 * serialized result member.
 */
using System.Threading.Tasks;
using ERPServer.DataAccess;
using ERPServer.Options;
using ImsPosLibraryCore.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;

namespace ERPServer.Controllers
{
    public class MercendizerController : Controller
    {
        private AppState _appState { get; }
        MercendizerDAL _saleCon;
        private JsonSerializerSettings _serializerSettings;

        public MercendizerController(MercendizerDAL SaleCon,AppState appState)
        {
            _saleCon = SaleCon;
            _appState = appState;
            // Indented formatting applies only where _serializerSettings is passed; the error
            // branches of the save and master endpoints serialize without it.
            _serializerSettings = new JsonSerializerSettings
            {
                Formatting = Formatting.Indented
            };
        }

        [HttpPost]       
        [Authorize]
        [Route("api/saveMerchandizer")]
        public async Task<IActionResult> saveMerchandizer([FromBody] object param)
        {
            var connectingUser = _appState.GetConnectingUser(Request);
            // The body is forwarded as received, typed only as object, with no check in this
            // action.
            dynamic result = await _saleCon.saveMercendizer(connectingUser, param);
            if (result.status == "ok")
            {
                // The whole result, status included, is serialized here, whereas the list endpoint
                // returns only result.result.
                var _json = JsonConvert.SerializeObject(result, _serializerSettings);
                return new OkObjectResult(_json);
            }
            else
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(result.result));
            }
        }

        [HttpGet]
        [Authorize]
        [Route("api/getMerchandiserList")]
        public async Task<IActionResult> getAllFreeQtyList()
        {
            var connectingUser = _appState.GetConnectingUser(Request);
            dynamic result = await _saleCon.getMerchandiserList(connectingUser);
            if (result.status == "ok")
            {
                var _json = JsonConvert.SerializeObject(result.result, _serializerSettings);
                return new OkObjectResult(_json);
            }
            else
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(result.result, _serializerSettings));
            }
        }

        [Authorize]
        [HttpGet]
        [Route("api/getMechandiserMaster")]
        public async Task<IActionResult> getFreeStockMaster(string MERCHANDISERID, string DMCODE)
        {
            var connectingUser = _appState.GetConnectingUser(Request);
            var result = await _saleCon.getMerchandiserMaster(connectingUser, MERCHANDISERID, DMCODE);
         
            var reslt = JsonConvert.SerializeObject(result);
            if (result.status == "ok")
            {
                // The result object itself is returned, so the framework's formatter serializes it
                // rather than _serializerSettings.
                return new OkObjectResult(result);
            }
            else
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(result.result));
            }
        }


    }
}
