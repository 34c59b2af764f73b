/*
 * Serves three authorized GET endpoints for drop-down data: cash and bank accounts, currencies and
 * item groups. Each one resolves the calling user from the request through _appState and passes it
 * to the matching _DDCon query. It then serializes the reply with the shared _serializerSettings.
 * A status of "ok" yields a 200 result, and any other status yields a 400 with the same kind of
 * payload.
 */
using ERPServer.DataAccess;
using ERPServer.Models;
using ERPServer.Options;
using ImsPosLibraryCore.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using System.Net.Mail;

namespace ERPServer.Controllers
{
    public partial class GetDropDownListController : Controller
    {
        [HttpGet, Authorize]
        [Route("api/getCashAndBankList")]
        public async Task<IActionResult> GetCashAndBankList()
        {
            ConnectingUser connectingUser = _appState.GetConnectingUser(this.Request);
            var response = await _DDCon.getCashAndBankList(connectingUser);

            // Only the exact lowercase status "ok" counts as success, so a null or differently
            // cased status takes the 400 branch.
            if (response.status == "ok")
            {
                // The value given to OkObjectResult is already JSON text, so the result carries
                // that string rather than the object.
                var accBooks = JsonConvert.SerializeObject(response.result, _serializerSettings);
                return new OkObjectResult(accBooks);
            }
            else
            {
                // The failure path still serializes result, so the caller receives whatever error
                // detail the data layer placed there.
                var accBooks = JsonConvert.SerializeObject(response.result, _serializerSettings);
                return new BadRequestObjectResult(accBooks);
            }
        }

        [HttpGet("api/getCurrencyList"), Authorize]
        public async Task<IActionResult> getCurrencyList()
        {
            ConnectingUser connectingUser = _appState.GetConnectingUser(this.Request);
            FunctionResponse response = await _DDCon.getCurrencyList(connectingUser);

            if (response.status == "ok")
            {
                var accBooks = JsonConvert.SerializeObject(response.result, _serializerSettings);
                return new OkObjectResult(accBooks);
            }
            else
            {
                var accBooks = JsonConvert.SerializeObject(response.result, _serializerSettings);
                return new BadRequestObjectResult(accBooks);
            }
        }

        [HttpGet, Authorize]
        [Route("api/getItemGroup")]
        public async Task<IActionResult> getItemGroup()
        {
            ConnectingUser connectingUser = _appState.GetConnectingUser(this.Request);
            var response = await _DDCon.getItemGroup(connectingUser);

            if (response.status == "ok")
            {
                // Unlike the other two endpoints, this serializes the whole response, status
                // included, rather than only its result.
                var accBooks = JsonConvert.SerializeObject(response, _serializerSettings);
                return new OkObjectResult(accBooks);
            }
            else
            {
                var accBooks = JsonConvert.SerializeObject(response, _serializerSettings);
                return new BadRequestObjectResult(accBooks);
            }
        }
    }
}
