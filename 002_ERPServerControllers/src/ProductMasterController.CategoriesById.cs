/*
 * Two authorized GET endpoints look up data by the code in the URL, differing only in which
 * data-access method they call. Each resolves the caller from the request, awaits the lookup, and
 * serializes its result with the shared settings into a 200 when status is "ok", otherwise a 400.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using ERPServer.Options;
using ERPServer.DataAccess;
using ERPServer.Models;
using ImsPosLibraryCore.Models;

namespace ERPServer.Controllers
{

    public partial class ProductMasterController : Controller
    {
        [HttpGet]
        [Authorize]
        [Route("api/getMCATbyId/{mcode}")]
        public async Task<IActionResult> getMCATbyId(String mcode)
        {
            // The caller is resolved first so the lookup runs for that user.
            ConnectingUser _user = _appState.GetConnectingUser(Request);
            // res is dynamic, so status and result are bound at runtime and a missing member
            // throws then.
            dynamic res = await _PDCon.getMCATbyId(_user, mcode);
            if (res.status == "ok")
            {
                var json = new OkObjectResult(JsonConvert.SerializeObject(res.result, _serializerSettings));
                return json;
            }
            else
            {
                // Any status other than "ok" gives 400, with result as the body.
                return new BadRequestObjectResult(JsonConvert.SerializeObject(res.result, _serializerSettings));
            }
        }

        [HttpGet]
        [Authorize]
        [Route("api/getMCAT1byId/{mcode}")]
        public async Task<IActionResult> getMCAT1byId(String mcode)
        {
            ConnectingUser _user = _appState.GetConnectingUser(Request);
            // Same flow as getMCATbyId, with only the data-access call changed.
            dynamic res = await _PDCon.getMCAT1byId(_user, mcode);
            if (res.status == "ok")
            {
                var json = new OkObjectResult(JsonConvert.SerializeObject(res.result, _serializerSettings));
                return json;
            }
            else
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(res.result, _serializerSettings));
            }
        }


    }
}
