/*
 * Exposes three authorized endpoints that share one path: resolve the calling user from the
 * request with `_appState`, hand it and the query or body to `_divCon`, then return 200 when the
 * returned status is "ok" and 400 otherwise, with the body serialized by Newtonsoft. Only the
 * ledger endpoint catches exceptions.
 */
using ERPServer.DataAccess;
using ERPServer.Models;
using ERPServer.Options;
using ImsPosLibraryCore.BusinessModels;
using ImsPosLibraryCore.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Data.SqlClient;
using Microsoft.IdentityModel.Tokens;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Threading.Tasks;

namespace ERPServer.Controllers
{
    public partial class AccountController : Controller
    {
        [HttpGet]
        [Authorize]
        [Route("api/getAccountLedgerForReport")]
        public async Task<IActionResult> getAccountLedgerForReport([FromQuery] int currentPage, [FromQuery] int maxResultCount, [FromQuery] string sort, [FromQuery] string filters)
        {
            dynamic response = new FunctionResponse { status = "error", result = "empty parameter" };
            try
            {
                var userInfo = _appState.GetConnectingUser(Request);
                // The filters and sort strings are passed through unchanged, so parsing and
                // validating them is left to `_divCon`.
                var res = await _divCon.getAccountLedgerForReport(userInfo, currentPage, maxResultCount, sort, filters);
                response = res;
                if (response.status == "ok")
                {
                    return Ok(JsonConvert.SerializeObject(response.result));
                }
                else
                {
                    return BadRequest(JsonConvert.SerializeObject(response.result));
                }
            }
            catch (Exception ex)
            {
                // Any exception raised here, including one from resolving the user, becomes a 400
                // whose body is only the exception message.
                return BadRequest(JsonConvert.SerializeObject(ex.Message));
            }
        }

        [HttpGet]
        [Authorize]
        [Route("api/getItemListPagedList")]
        public async Task<IActionResult> getItemListPagedList(PagedQueryRequestDto query)
        {
            var userInfo = _appState.GetConnectingUser(Request);
             // Nothing here catches exceptions, so a failure in this call or in user lookup
             // propagates out of the action.
             FunctionResponse response = await _divCon.getItemListPagedList(userInfo, query);
            if (response.status == "ok")
            {
                // Both branches of this endpoint apply `_serializerSettings`.
                dynamic jsRes = JsonConvert.SerializeObject(response.result, _serializerSettings);
                return Ok(jsRes);
            }
            else
            {
                return BadRequest(JsonConvert.SerializeObject(response.result, _serializerSettings));
            }
        }

        [Authorize()]
        [HttpPost()]
        [Route("api/getCostCenterName")]
        public async Task<IActionResult> getCostCenterName([FromBody()] dynamic param)
        {
            var userInfo = _appState.GetConnectingUser(Request);
            dynamic response = await _divCon.getCostCenterName(userInfo, param);
            
            if (response.status == "ok")
            {
                // On success the whole response, including its status, is serialized, unlike the
                // other endpoints, which send only the result.
                dynamic jsRes = JsonConvert.SerializeObject(response, _serializerSettings);
                return Ok(jsRes);
            }
            else
            {
                // The error body holds only the result and uses default serializer settings, not
                // `_serializerSettings`.
                return BadRequest(JsonConvert.SerializeObject(response.result));
            }
           
        }
    }
}
