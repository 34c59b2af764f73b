/*
 * Serves two authorized GET endpoints over stock settlements. Each one gets the calling user from
 * the request through AppState and passes that user to StockSettlementDal. The DAL returns a
 * status and a result, which the action turns into an HTTP reply. The result is serialized to an
 * indented JSON string with Newtonsoft. A status of "ok" gives 200, and any other status gives
 * 400.
 */
using ERPServer.DataAccess;
using ERPServer.Options;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using System.Threading.Tasks;

namespace ERPServer.Controllers
{
    public class StockSettlemenentController : Controller
    {
        private StockSettlementDal _SSCon;
        JsonSerializerSettings _serializerSettings;
        private AppState _appState { get; }
        public StockSettlemenentController(StockSettlementDal SSCon, AppState appState)
        {
            _SSCon = SSCon;
            _appState = appState;
            // Both actions share these settings, so success and error bodies are pretty-printed in
            // the same way.
            _serializerSettings = new JsonSerializerSettings()
            {
                Formatting = Newtonsoft.Json.Formatting.Indented
            };
        }


        [HttpGet]
        [Authorize]
        [Route("api/getAllSettlement")]
        public async Task<IActionResult> Get()
        {
            var user = _appState.GetConnectingUser(Request);
            var result = _SSCon.getAllSettlement(user);

            // The comparison is exact and case-sensitive, so any other value, including null,
            // takes the 400 branch.
            if (result.status == "ok")
            {
                var returnRes = JsonConvert.SerializeObject(result.result, _serializerSettings);
                return new OkObjectResult(returnRes);
            }
            else
            {
                // The failure branch still serializes result.result, so the DAL's own error
                // payload becomes the response body.
                return new BadRequestObjectResult(JsonConvert.SerializeObject(result.result, _serializerSettings));
            }
        }

        [HttpGet]
        [Authorize]
        [Route("api/getSettlementMode")]
        public async Task<IActionResult> GetSettlementMode()
        {
            var user = _appState.GetConnectingUser(Request);
            var result = _SSCon.getSettlementMode(user);

            if (result.status == "ok")
            {
                var returnRes = JsonConvert.SerializeObject(result.result, _serializerSettings);
                return new OkObjectResult(returnRes);
            }
            else
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(result.result, _serializerSettings));
            }
        }




    }
}
