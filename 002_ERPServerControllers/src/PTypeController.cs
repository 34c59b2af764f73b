/*
 * Exposes two authorized HTTP endpoints that resolve the calling user from the request through
 * AppState, delegate to PTypeDal, and return its dynamic result as a JSON string. A status of "ok"
 * yields a 200 response and anything else a 400. The list endpoint returns only the result
 * payload, while the save endpoint returns the whole result object on success.
 */
using System.Threading.Tasks;
using ERPServer.DataAccess;
using ERPServer.Options;
using ImsPosLibraryCore.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;

namespace ERPServer.Controllers
{
    public class PTypeController : Controller
    {
        private PTypeDal _divCon;
        private JsonSerializerSettings _serializerSettings;
        private AppState _appState { get; }

        public PTypeController(PTypeDal divCon, AppState appState)
        {
            _divCon = divCon;
            _appState = appState;
            // Indented formatting applies to every response except the save endpoint's error body,
            // which is serialized without these settings.
            _serializerSettings = new JsonSerializerSettings()
            {
                Formatting = Formatting.Indented
            };
        }

        [HttpGet, Authorize]
        [Route("api/getPTypeList")]
        public async Task<IActionResult> GetPTypeList()
        {
            // The user resolved from the current request is passed to the data layer on each call.
            ConnectingUser ConUser = _appState.GetConnectingUser(Request);
            dynamic result = await _divCon.getPTypeList(ConUser);

            if (result.status == "ok")
            {
                var data = JsonConvert.SerializeObject(result.result, _serializerSettings);
                return new OkObjectResult(data);
            }
            else
            {
                var data = JsonConvert.SerializeObject(result.result, _serializerSettings);
                return new BadRequestObjectResult(data);
            }

        }


        [HttpPost, Authorize]
        [Route("api/savePType")]
        public async Task<IActionResult> savePType([FromBody]object param)
        {
            ConnectingUser ConUser = _appState.GetConnectingUser(Request);
            dynamic result = await _divCon.savePType(ConUser,param);

            if (result.status == "ok")
            {
                // Unlike the list endpoint, the success body here is the full result, status
                // included.
                var data = JsonConvert.SerializeObject(result, _serializerSettings);
                return new OkObjectResult(data);
            }
            else
            {
                var data = JsonConvert.SerializeObject(result.result);
                return new BadRequestObjectResult(data);
            }

        }



    }
}
