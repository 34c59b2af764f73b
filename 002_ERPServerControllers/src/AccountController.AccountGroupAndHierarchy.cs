/*
 * Two authorized GET endpoints return the account ledger groups and the account hierarchy for the
 * calling user. Each one gets the user from the request through _appState, awaits the matching
 * _divCon call and then checks the status of the response. A status of "ok" returns 200 with the
 * whole response serialized. Any other status returns 400 with only its result field, and any
 * exception returns 400 with the exception message.
 */
using ERPServer.Options;
using ERPServer.DataAccess;
using ImsPosLibraryCore.BusinessModels;
using ImsPosLibraryCore.Models;
using Microsoft.AspNetCore.Mvc;
using ERPServer.Models;
using Newtonsoft.Json;
using System.Net.Mail;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Cors;
using Microsoft.Extensions.Primitives;
using PDFCreator;
using ClosedXML.Excel;

namespace ERPServer.Controllers
{
    public partial class AccountController : Controller
    {
        [HttpGet, Authorize]
        [Route("api/getAccountGroup")]
        public async Task<IActionResult> getAccountLedgerGroup()
        {

            // The default value is replaced by the awaited result before its status is read.
            dynamic res = new FunctionResponse() { status = "error", result = "empty parameter" };
            try
            {
                ConnectingUser confirmedUser = _appState.GetConnectingUser(Request);


                var vda = await _divCon.getAccountLedgerGroup(confirmedUser);

                res = vda;

                // Because res is dynamic, status is bound at runtime, so a result without that
                // member throws here and the catch turns it into a 400.
                if (res.status == "ok")
                {
                    return new OkObjectResult(JsonConvert.SerializeObject(res));
                }
                else
                {
                    return new BadRequestObjectResult(JsonConvert.SerializeObject(res.result));
                }
            }
            catch (Exception e)
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(e.Message));
            }
        }

        [HttpGet, Authorize]
        [Route("api/getAllHierachy")]
        public async Task<IActionResult> GetChannel()
        {
            dynamic res = new FunctionResponse() { status = "error", result = "empty parameter" };
            try
            {
                ConnectingUser confirmedUser = _appState.GetConnectingUser(Request);


                // This endpoint follows the same flow, calling getHierachy instead.
                var vda = await _divCon.getHierachy(confirmedUser);

                res = vda;

                if (res.status == "ok")
                {
                    return new OkObjectResult(JsonConvert.SerializeObject(res));
                }
                else
                {
                    return new BadRequestObjectResult(JsonConvert.SerializeObject(res.result));
                }
            }
            catch (Exception e)
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(e.Message));
            }
        }
    }
}
