/*
 * Exposes an authorized GET endpoint that looks up party ledger groups for a party type on behalf
 * of the calling user and returns the outcome as JSON. Empty input, failed lookups and exceptions
 * all become a 400 with only a message, while success returns the whole response object.
 */
using ERPServer.DataAccess;
using ERPServer.Options;
using ImsPosLibraryCore.DataAccessLayer;
using ImsPosLibraryCore.DataAccessLayer.CustomerDAO;
using ImsPosLibraryCore.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;

namespace ERPServer.Controllers
{
    public partial class AccountController : Controller
    {
        [HttpGet]
        [Authorize]
        [Route("api/getPartyGroup/{pType}")]
        public async Task<IActionResult> getPartyLedgerGroupByPtype(string ptype)
        {
            // The preset error is returned only when the parameter is empty. Otherwise the
            // lookup's result replaces it, and dynamic lets status and result be read from
            // whatever that call returns.
            dynamic objResponse = new FunctionResponse() { status = "error", result = "empty parameter" };
            if (String.IsNullOrEmpty(ptype))
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(objResponse.result));
            }
            try
            {
                ConnectingUser _connectingUser = _appState.GetConnectingUser(Request);
                objResponse = await _divCon.getPartyLedgerGroup(_connectingUser, ptype);
                // Only the exact status "ok" counts as success; any other value returns just the
                // result field as a 400.
                if (objResponse.status == "ok")
                {
                    return new OkObjectResult(JsonConvert.SerializeObject(objResponse));
                }
                else
                {
                    return new BadRequestObjectResult(JsonConvert.SerializeObject(objResponse.result));
                }

            }
            catch (Exception ex)
            {
                // Failures from resolving the user or from the data call reach the client as a 400
                // carrying only the exception message.
                return new BadRequestObjectResult(JsonConvert.SerializeObject(ex.Message));
            }
        }
    }
}
