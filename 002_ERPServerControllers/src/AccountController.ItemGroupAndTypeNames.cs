using ERPServer.DataAccess;
using ERPServer.Models;
using ERPServer.Options;
using ImsPosLibraryCore.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;

namespace ERPServer.Controllers
{
    /// <summary>
    /// Both actions have the same shape: resolve the caller, pass the raw JSON body to the data
    /// layer, then branch on its status string.
    /// </summary>
    public partial class AccountController : Controller
    {
        #if false // declared in AccountController.cs
        private AppState _appState { get; }
        AccountDal _divCon;
        JsonSerializerSettings _serializerSettings;
        #endif


        [Authorize]
        [HttpPost]
        [Route("api/getItemGroupName")]
        public async Task<IActionResult> getItemGroupName([FromBody] object param)
        {
            ConnectingUser _connectedUser = _appState.GetConnectingUser(this.Request);
            dynamic response = await _divCon.getItemGroupName(_connectedUser, param);
            // Only the exact status "ok" counts as success; any other value, including a missing
            // status, becomes a 400.
            if (response.status == "ok")
            {
                // On success the whole response object, status included, is serialized with the
                // configured settings, not just its result.
                var resultShow = JsonConvert.SerializeObject(response, _serializerSettings);
                return new OkObjectResult(resultShow);
            }
            else
            {
                // On failure only the result part is serialized, and with default settings.
                return new BadRequestObjectResult(JsonConvert.SerializeObject(response.result));
            }

        }

        [Authorize]
        [HttpPost]
        [Route("api/getItemTypeName")]
        public async Task<IActionResult> getItemTypeName([FromBody] object param)
        {
            ConnectingUser _connectedUser = _appState.GetConnectingUser(this.Request);
            dynamic response = await _divCon.getItemTypeName(_connectedUser, param);
            if (response.status == "ok")
            {
                var resultShow = JsonConvert.SerializeObject(response, _serializerSettings);
                return new OkObjectResult(resultShow);
            }
            else
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(response.result));
            }

        }
    }

}
