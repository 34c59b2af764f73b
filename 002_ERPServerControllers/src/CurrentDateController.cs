/*
 * Serves an anonymous GET route that identifies the caller from the request and asks the data
 * layer for the current date. It returns the result as pre-serialized JSON text, which is indented
 * on success.
 */
using System;
using System.Threading.Tasks;
using ERPServer.DataAccess;
using ERPServer.Options;
using ImsPosLibraryCore.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.IdentityModel.Tokens;
using Newtonsoft.Json;


namespace ERPServer.Controllers


{
    public class CurrentDateController : Controller
    {
        private CurrentDateDal _divCon;
        private AppState _appState { get; }
        /// <summary>
        /// Used only on the success path; error payloads are serialized with default settings.
        /// </summary>
        private JsonSerializerSettings _serializerSettings;
        public CurrentDateController(CurrentDateDal divCon, AppState appState)
        {
            _divCon = divCon;
            _appState = appState;
            _serializerSettings = new JsonSerializerSettings
            {
                Formatting = Formatting.Indented
            };
        }

        [HttpGet]
        [AllowAnonymous]
        [Route("api/getCurrentDate")]
        public async Task<IActionResult> Get()
        {
            ConnectingUser conUser = _appState.GetConnectingUser(Request);
            FunctionResponse res = await _divCon.getCurrentDate(conUser);
            // Only the exact status "ok" counts as success; any other value gives a 400 carrying
            // the serialized result.
            if (res.status == "ok")
            {
                // The object result wraps already-formatted text rather than the raw result
                // object.
                String jsonString = JsonConvert.SerializeObject(res.result, _serializerSettings);
                return new OkObjectResult(jsonString);
            }
            return new BadRequestObjectResult(JsonConvert.SerializeObject(res.result));
        }
    }
}
