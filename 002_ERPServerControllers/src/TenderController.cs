/*
 * Serves an authorized GET endpoint that identifies the caller from the request through shared app
 * state and asks the tender data layer for wallet names. It returns the whole response as indented
 * JSON when the status is "ok", and otherwise only the result.
 */
using System;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json.Linq;
using Microsoft.Extensions.Configuration;
using System.Threading.Tasks;
using ERPServer.DataAccess;
using ERPServer.Options;
using Newtonsoft.Json;
using Microsoft.AspNetCore.Authorization;
using ImsPosLibraryCore.Models;
using Microsoft.AspNetCore.Hosting;

namespace ERPServer.Controllers
{
    public class TenderController : Controller
    {
        private TenderDAL _TenderCon;
        private AppState _appState { get; }
        JsonSerializerSettings _serializerSettings;
        public TenderController(TenderDAL tenderCon, AppState appState)
        {
            _TenderCon = tenderCon;
            _appState = appState;
            // Only the success path uses these indented settings; the error path serializes with
            // defaults.
            _serializerSettings = new JsonSerializerSettings
            {
                Formatting = Newtonsoft.Json.Formatting.Indented
            };
        }

        [Authorize]
        [HttpGet, Route("api/GetTenderTypes")]
        public async Task<IActionResult> getTenderTypes()
        {
            ConnectingUser user = _appState.GetConnectingUser(Request);
            FunctionResponse response = await _TenderCon.WalletName(user);

            // Any status other than exactly "ok", including null, goes to BadRequest.
            if (response.status == "ok")
            {
                string walletnames = JsonConvert.SerializeObject(response, _serializerSettings);
                return Ok(walletnames);
            }
            else
            {
                // The status field is dropped here, so clients see only the result payload.
                return BadRequest(JsonConvert.SerializeObject(response.result));
            }
        }


    }
}
