/*
 * Serves customer data for dropdown lists through two authorized GET endpoints. Each one resolves
 * the connecting user from the request, asks _DDCon for the data, and checks the outcome's status.
 * A status of "ok" returns 200 and anything else returns 400, with the outcome's result serialized
 * using the shared settings in both cases.
 */
using ERPServer.DataAccess;
using ERPServer.Options;
using ImsPosLibraryCore.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;

namespace ERPServer.Controllers
{
    public partial class GetDropDownListController : Controller
    {
        //----------- get all customer in DropDown List -------------

        [HttpGet]
        [Authorize]
        [Route("api/getCustomers")]
        public async Task<IActionResult> GetCustomers()

        {
            ConnectingUser _user = _appState.GetConnectingUser(Request);
            dynamic functionOutcome = await _DDCon.getCustomers(_user);
            // The outcome is dynamic, so status and result are bound at runtime and a missing
            // member fails only when the request runs.
            if (functionOutcome.status == "ok")
                return new OkObjectResult(JsonConvert.SerializeObject(functionOutcome.result, _serializerSettings));
            else
                return new BadRequestObjectResult(JsonConvert.SerializeObject(functionOutcome.result, _serializerSettings));
        }

        //----------- get  customer info by CusId in DropDown List -------------

        [HttpGet]
        [Authorize]
        [Route("api/getCustomerbyCustomerID/{acid}")]
        public async Task<IActionResult> getCustomerbyCustomerID(string acid)

        {
            ConnectingUser _user = _appState.GetConnectingUser(Request);
            // The acid route segment is passed through as a string with no checks here.
            dynamic functionOutcome = await _DDCon.getCustomerbyCustomerID(_user, acid);
            // Same handling as the customer list: a status other than "ok" returns 400 with the
            // result as the body.
            if (functionOutcome.status == "ok")
                return new OkObjectResult(JsonConvert.SerializeObject(functionOutcome.result, _serializerSettings));
            else
                return new BadRequestObjectResult(JsonConvert.SerializeObject(functionOutcome.result, _serializerSettings));
        }



    }
}
