/*
 * Exposes two authorized endpoints that resolve the calling user's connection from the request and
 * pass it to _divCon: one lists account groups, the other saves a ledger from a raw JSON body.
 * Both answer 200 with serialized JSON when status is "ok", otherwise 400.
 */
using Microsoft.AspNetCore.Mvc;
using ERPServer.DataAccess;
using Newtonsoft.Json;
using Microsoft.AspNetCore.Authorization;
using ERPServer.Options;

namespace ERPServer.Controllers
{


    public partial class AccountController : Controller
    {
        [HttpGet, Authorize]
        [Route("api/AllAccountGroup")]
        public async Task<IActionResult> AllACGroup()
        {
            dynamic dynemicResultforativation = new ImsPosLibraryCore.Models.FunctionResponse { status = "error", result = "empty parameter" };
            try
            {
                var Ucon = _appState.GetConnectingUser(Request);
                ImsPosLibraryCore.Models.FunctionResponse data = await _divCon.AllAcGroup(Ucon);
                dynemicResultforativation = data;
                // The status is compared as a string, so any value other than exactly "ok" falls
                // to the 400 branch.
                if (dynemicResultforativation.status == "ok")
                {
                    return Ok(JsonConvert.SerializeObject(dynemicResultforativation));
                }
                else
                {
                    // Only the result field is sent back, so the client does not receive the
                    // status.
                    return BadRequest(JsonConvert.SerializeObject(dynemicResultforativation.result));
                }


            }
            catch (Exception ex)
            {
                // Failures in connection lookup or the data call become a 400 carrying just the
                // exception message.
                return BadRequest(JsonConvert.SerializeObject(ex.Message));
            }
        }





        [HttpPost, Authorize]
        [Route("api/saveAccountLedgerOnly")]
        public async Task<IActionResult> saveAccountLedger([FromBody] object param)
        {
            // There is no catch here, so exceptions pass to the framework instead of becoming a
            // 400 as in AllACGroup.
            var Ucon = _appState.GetConnectingUser(Request);
            dynamic dynemicResultforativation = await _divCon.SaveAccountOnly(Ucon, param);
            if (dynemicResultforativation.status == "ok")
            {
                // Uses _serializerSettings, whereas the group listing serializes with default
                // settings.
                var jsonToReturn = JsonConvert.SerializeObject(dynemicResultforativation, _serializerSettings);
                return Ok(jsonToReturn);
            }
            else
            {
                return BadRequest(JsonConvert.SerializeObject(dynemicResultforativation.result));
            }
        }

    }
}
