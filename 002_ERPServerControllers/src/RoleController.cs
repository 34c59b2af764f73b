/*
 * Exposes an authorized GET endpoint that resolves the calling user from the request through the
 * shared AppState, asks RoleDataAccess for that user's form hierarchy, and returns the result
 * serialized as indented JSON: a 200 response when the data layer reports status "ok", and a 400
 * response otherwise.
 */
using System.Threading.Tasks;
using ERPServer.DataAccess;
using ERPServer.Options;
using ImsPosLibraryCore.Models;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Authorization;
using Newtonsoft.Json;

namespace ERPServer.Controllers
{
    public class RoleController : Controller
    {
        RoleDataAccess rda;
        private readonly JsonSerializerSettings _serializerSettings;
        private AppState _appState { get; }

        public RoleController(RoleDataAccess _rda, AppState appState)
        {
            rda = _rda;
            _appState = appState;
            _serializerSettings = new JsonSerializerSettings { Formatting = Newtonsoft.Json.Formatting.Indented };
        }

        /// <summary>
        /// To load the function heirarchy tree
        /// </summary>
        /// <returns>Json Object of the Functions</returns>
        [HttpGet]
        [Authorize]
        [Route("api/getFormHeirarchy")]
        public async Task<IActionResult> getFormHeirarcy()
        {
            var user = _appState.GetConnectingUser(Request);
            dynamic response = await rda.getFormHeirarchy(user);

            // Because response is dynamic, status and result are only resolved at runtime. Any
            // status other than exactly "ok" takes the bad-request branch.
            if (response.status == "ok")
            {
                var result = JsonConvert.SerializeObject(response.result, _serializerSettings);
                return new OkObjectResult(result);
            }
            else
            {
                var result = JsonConvert.SerializeObject(response.result, _serializerSettings);
                return new BadRequestObjectResult(result);
            }
        }
    }
}
