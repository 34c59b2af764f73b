/*
 * Two authorized GET endpoints fetch ledger items for the calling user. Each resolves the caller
 * from the request through _appState and passes it, with the route value, to _divCon. When the
 * returned status is "ok", the whole response is serialized with a 200; otherwise only its result
 * goes back with a 400. Any exception becomes a 400 carrying the exception message.
 */
using System;
using System.Threading.Tasks;
using ImsPosLibraryCore.Models;
using ERPServer.DataAccess;
using ERPServer.Options;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
namespace ERPServer.Controllers {
    public partial class AccountController : Controller {
        [HttpGet]
        [Authorize]
        [Route("api/getPartyItem/{pType}")]
        public async Task<IActionResult> getPartyLedgerItemByPtype(string ptype)
        {
            // The preset error response is only returned for an empty ptype, and only its result
            // text is serialized.
            dynamic response = new FunctionResponse { status = "error", result = "empty parameter" };
            if (string.IsNullOrEmpty(ptype))
            {
                return BadRequest(JsonConvert.SerializeObject(response.result));
            }
            try
            {

                ConnectingUser connecting = _appState.GetConnectingUser(Request);
                var result = await _divCon.getPartyLedgerItem(connecting, ptype);
                response = result;
                // status is read dynamically, so a result lacking that member throws at runtime
                // and ends in the catch as a 400.
                if (response.status == "ok")
                {
                    return Ok(JsonConvert.SerializeObject(response));
                }
                return BadRequest(JsonConvert.SerializeObject(response.result));
            }
            catch (Exception exe)
            {

                return BadRequest(JsonConvert.SerializeObject(exe.Message));

            }
        }

        [HttpGet]
        [Authorize]
        [Route("api/getAccountItem/{Prefix}")]
        public async Task<IActionResult> getAccountLedgerItem(string Prefix)
        {
            // Prefix gets no empty check here, and the data call's result replaces this preset
            // before it is read.
            dynamic response = new FunctionResponse { status = "error", result = "empty parameter" };

            try
            {

                ConnectingUser connecting = _appState.GetConnectingUser(Request);
                var result = await _divCon.getAccountLedgerItem(connecting, Prefix);
                response = result;
                if (response.status == "ok")
                {
                    return Ok(JsonConvert.SerializeObject(response));
                }
                return BadRequest(JsonConvert.SerializeObject(response.result));
            }
            catch (Exception exe)
            {

                return BadRequest(JsonConvert.SerializeObject(exe.Message));

            }
        }

    }
}
