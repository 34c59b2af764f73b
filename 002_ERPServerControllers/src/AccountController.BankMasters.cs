/*
 * Fetches bank master records through _divCon for the user resolved from the request and returns
 * them as JSON strings. A status of "ok" maps to 200 and anything else to 400. The paged GET
 * passes paging, sort and filter query values through unchanged. The POST forwards the raw body
 * object and turns any thrown exception into a 400 carrying its message.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;

namespace ERPServer.Controllers
{
    public partial class AccountController : Controller
    {
        [HttpGet]
        [Authorize]
        [Route("api/getAllBankMasterPagedList")]
        public async Task<IActionResult> getAllBankPagedList([FromQuery] int currentPage, [FromQuery] int maxResultCount, [FromQuery] string sort,  [FromQuery] string filters)
        {
            var user = _appState.GetConnectingUser(Request);
            dynamic result = await _divCon.getBankMasterPagedList(user, currentPage, maxResultCount, sort, filters);
            // Because result is dynamic, a missing status member only fails at runtime.
            if (result.status == "ok")
            {
                // Only the inner result is serialized here, while the list endpoint below
                // serializes the whole response, including status.
                var data = JsonConvert.SerializeObject(result.result, _serializerSettings);
                return new OkObjectResult(data);
            }
            else
            {
                var data = JsonConvert.SerializeObject(result.result, _serializerSettings);
                return new BadRequestObjectResult(data);
            }

        }

        [Authorize]
        [HttpPost]
        [Route("api/getBankMasterlist")]
        public async Task<IActionResult> getBankMasterlist([FromBody] object queryObj)
        {
           try
            {
                var user = _appState.GetConnectingUser(Request);
                dynamic result = await _divCon.getBankMaster(user, queryObj);
                if (result.status == "ok")
                {
                    var data = JsonConvert.SerializeObject(result, _serializerSettings);
                    return new OkObjectResult(data);
                }
                else
                {
                    // Without _serializerSettings, this error payload uses Newtonsoft's default
                    // settings.
                    var data = JsonConvert.SerializeObject(result.result);
                    return new BadRequestObjectResult(data);
                }

            }
            catch(Exception ex)
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(ex.Message));
            }
        }
    }
}
