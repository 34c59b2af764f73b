/*
 * Two authorized GET endpoints each take an acid from the route, resolve the calling user from the
 * request, and await a matching lookup on _DDCon. The lookup returns a dynamic object with status
 * and result; result is serialized to a JSON string with the shared _serializerSettings and
 * returned as 200 when status is "ok", otherwise as 400.
 */
using ERPServer.DataAccess;
using ImsPosLibraryCore;
using ImsPosLibraryCore.Models;
using Newtonsoft.Json;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.IdentityModel.Tokens;
using Microsoft.Net.Http.Headers;
using System;
using System.IdentityModel.Tokens.Jwt;
using System.Net.Http;
using System.Security.Claims;
using System.Threading.Tasks;
using ERPServer.Options;
using Microsoft.Extensions.Configuration;
using Microsoft.AspNetCore.StaticFiles;
using System.Net.Http.Json;
using System.Data.SqlClient;
using Microsoft.CSharp;
using ClosedXML;
using ClosedXML.Excel;

namespace ERPServer.Controllers
{
    public partial class GetDropDownListController : Controller
    {
        [HttpGet]
        [Authorize]
        [Route("api/getCustomerIDFromCProfile/{acid}")]
        public async Task<IActionResult> getCustomerIDFromCProfile(string acid)
        {
            // The connecting user is built from the current request and passed to the data layer,
            // so the lookup runs for that caller.
            ConnectingUser cu = _appState.GetConnectingUser(Request);
            dynamic fres = await _DDCon.getCustomerIDFromCProfile(cu, acid);
            // fres is dynamic, so status and result are bound at runtime, and any status other
            // than exactly "ok" takes the error branch.
            if (fres.status == "ok")
            {
                dynamic result = JsonConvert.SerializeObject(fres.result, _serializerSettings);

                return new OkObjectResult(result);
            }
            else
            {
                // The failure body is serialized the same way as success, so callers still receive
                // the data layer's result, only with a 400 code.
                dynamic result = JsonConvert.SerializeObject(fres.result, _serializerSettings);
                return new BadRequestObjectResult(result);
            }
        }

        [HttpGet]
        [Authorize]
        [Route("api/getMemershipFromCustID/{acid}")]
        public async Task<IActionResult> getMemershipFromCustID(string acid)
        {
            ConnectingUser cu = _appState.GetConnectingUser(Request);
            // Same flow as the customer-id endpoint, with acid passed unchanged to the membership
            // lookup.
            dynamic fres = await _DDCon.getMemershipFromCustID(cu, acid);
            if (fres.status == "ok")
            {
                dynamic result = JsonConvert.SerializeObject(fres.result, _serializerSettings);

                return new OkObjectResult(result);
            }
            else
            {
                dynamic result = JsonConvert.SerializeObject(fres.result, _serializerSettings);
                return new BadRequestObjectResult(result);
            }
        }
    }
}
