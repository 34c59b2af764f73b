/*
 * Offers one authorized check that reports whether the calling user, as resolved by AppState from
 * the request, carries a user connection string, answering with a FunctionResponse whose status is
 * "ok" or "error".
 */
using System.Data.SqlClient;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;

using ImsPosLibraryCore.Core;
using ImsPosLibraryCore.DataAccessLayer;
using ImsPosLibraryCore.Models;
using Microsoft.AspNetCore.Authorization;
using ERPServer.Options;

namespace ERPServer.Controllers {
    public class TokenController : Controller {
        private AppState _appState { get; }
        private JsonSerializerSettings _serializerSettings;

        public TokenController(AppState appState) {
            _appState = appState;
        }


        [HttpGet]
        [Authorize]
        [Route("api/FromLog")]
        public async Task<IActionResult> getFromLog() {
            ConnectingUser connectingUser = _appState.GetConnectingUser(this.Request);
            string con = connectingUser.userConnectionString;

            // A null connection string yields 400, while an empty string still counts as present
            // and yields 200.
            if (con != null) {
                return Ok(new FunctionResponse { status = "ok" });
            }

            return BadRequest(new FunctionResponse { status = "error" });
        }
    }
}
