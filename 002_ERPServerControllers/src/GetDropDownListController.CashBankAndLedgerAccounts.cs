/*
 * Serves four authorized GET endpoints that return cash, bank, purchase-account and sales-account
 * lists. Each action gets the calling user from the request through _appState, passes it to the
 * matching _DDCon query, and checks the returned status. A status of exactly "ok" gives a 200
 * response holding the result as a JSON string; any other status gives a 400 response holding the
 * serialized result.
 */
using ERPServer.DataAccess;
using ERPServer.Options;
using ImsPosLibraryCore.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using System.Threading.Tasks;

namespace ERPServer.Controllers
{
    public partial class GetDropDownListController : Controller
    {
        [HttpGet, Authorize, Route("api/getCashList")]
        public async Task<IActionResult> GetCashList()
        {
            // The user is resolved first because the _DDCon query takes it as its only argument.
            ConnectingUser currentUser = _appState.GetConnectingUser(Request);

            var customerList = await _DDCon.getCashList(currentUser);
            // The comparison is case-sensitive, so a status of "OK" or null takes the 400 path.
            if (customerList.status == "ok")
            {
                // The result is serialized here with _serializerSettings, so the response body is
                // an already-built JSON string rather than an object left to the framework to
                // format.
                var json = JsonConvert.SerializeObject(customerList.result, _serializerSettings);
                return new OkObjectResult(json);
            }
            // On failure the client still receives whatever the query placed in result.
            return new BadRequestObjectResult(JsonConvert.SerializeObject(customerList.result, _serializerSettings));
        }

        [HttpGet, Authorize, Route("api/getBankList")]
        public async Task<IActionResult> GetBankList()
        {
            ConnectingUser currentUser = _appState.GetConnectingUser(Request);

            var bankList = await _DDCon.getBankList(currentUser);
            if (bankList.status == "ok")
            {
                var json = JsonConvert.SerializeObject(bankList.result, _serializerSettings);
                return new OkObjectResult(json);
            }
            return new BadRequestObjectResult(JsonConvert.SerializeObject(bankList.result, _serializerSettings));
        }



        [HttpGet, Authorize, Route("api/getPurchaseAcList")]
        public async Task<IActionResult> GetPurchaseAcList()
        {
            ConnectingUser currentUser = _appState.GetConnectingUser(Request);

            FunctionResponse customerList = await _DDCon.getPurchaseAcList(currentUser);
            if (customerList.status == "ok")
            {
                var json = JsonConvert.SerializeObject(customerList.result, _serializerSettings);
                return new OkObjectResult(json);
            }

            return new BadRequestObjectResult(JsonConvert.SerializeObject(customerList.result));
        }

        [HttpGet, Authorize, Route("api/getSalesAcList")]
        public async Task<IActionResult> GetSalesAcList()
        {
            ConnectingUser currentUser = _appState.GetConnectingUser(Request);

            FunctionResponse customerList = await _DDCon.getSalesAcList(currentUser);
            if (customerList.status == "ok")
            {
                var json = JsonConvert.SerializeObject(customerList.result, _serializerSettings);
                return new OkObjectResult(json);
            }

            return new BadRequestObjectResult(JsonConvert.SerializeObject(customerList.result, _serializerSettings));
        }

    }
}
