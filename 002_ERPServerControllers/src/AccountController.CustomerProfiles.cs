/*
 * Serves authorized GET endpoints for customer profile, account and mobile bill-item lookups. Each
 * action gets the calling user from the request through _appState and passes that user, with any
 * route and query values, to a matching _divCon method. It then turns the returned status into a
 * response: "ok" gives 200 and anything else gives 400. The body is already a JSON string made
 * with the shared _serializerSettings.
 */
using ERPServer.DataAccess;
using ERPServer.Models;
using ERPServer.Options;
using ImsPosLibraryCore.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Claims;
using System.Threading.Tasks;

namespace ERPServer.Controllers
{
    public partial class AccountController : Controller
    {
        #region Get
        [HttpGet]
        [Authorize]
        [Route("api/getCustomerProfileList")]
        public async Task<IActionResult> GetCustomerProfileList()
        {
            ConnectingUser cu = _appState.GetConnectingUser(Request);
            // fn is dynamic, so status and result are only resolved at runtime. A returned object
            // without them throws here, and this action has no catch.
            dynamic fn = await _divCon.getCustomerProfileList(cu);

            // Only the exact string "ok" counts as success. Any other value, including different
            // casing, goes to the 400 branch.
            if (fn.status == "ok")
            {
                var data = JsonConvert.SerializeObject(fn.result, _serializerSettings);
                return new OkObjectResult(data);
            }
            else
            {
                // The failure body is still fn.result, so whatever error detail the data layer put
                // there reaches the client.
                return new BadRequestObjectResult(JsonConvert.SerializeObject(fn.result, _serializerSettings));
            }
        }
        [HttpGet]
        [Authorize]
        [Route("api/getCustomerProfileListByID/{CUSTID}")]
        public async Task<IActionResult> GetCustomerProfileListById([FromRoute] string CUSTID)
        {
            // The try covers both user resolution and the data call. Any exception becomes a 400
            // whose body is only the serialized exception message.
            try
            {
                ConnectingUser cu = _appState.GetConnectingUser(Request);
                dynamic fn = await _divCon.getCustomerProfileListById(cu, CUSTID);
                if (fn.status == "ok")
                {
                    // Unlike the other actions, this one serializes the whole fn object, status
                    // included, on both success and failure.
                    return new OkObjectResult(Newtonsoft.Json.JsonConvert.SerializeObject(fn, _serializerSettings));
                }
                else
                {
                    return new BadRequestObjectResult(Newtonsoft.Json.JsonConvert.SerializeObject(fn, _serializerSettings));
                }
            }
            catch (Exception ex)
            {
                return BadRequest(Newtonsoft.Json.JsonConvert.SerializeObject(ex.Message, _serializerSettings));
            }
        }
        [HttpGet]
        [Authorize]
        [Route("api/getAccountPagedListByPType/{account}/{pType}")]
        public async Task<IActionResult> getAccountPagedListByPType([FromRoute] string account,[FromRoute] string pType, PagedQueryRequestDto query)
        {
            ConnectingUser cu = _appState.GetConnectingUser(Request);
            var fn = await _divCon.getAccountPagedListByPType(cu, account, pType, query);
            if (fn.status == "ok")
            {
                var data = JsonConvert.SerializeObject(fn.result, _serializerSettings);
                return new OkObjectResult(data);
            }
            else
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(fn.result, _serializerSettings));
            }
        }
        /// <summary>
        /// This reuses the C# name of the previous action with a different parameter list. The
        /// distinct route keeps the two apart, and this one calls the customer-profile paged query
        /// instead.
        /// </summary>
        [HttpGet]
        [Authorize]
        [Route("api/getCustomerFromCustomerProfile")]
        public async Task<IActionResult> getAccountPagedListByPType(PagedQueryRequestDto query)
        {
            ConnectingUser cu = _appState.GetConnectingUser(Request);
            var fn = await _divCon.getCustomerProfilePagedList(cu, query);
            if (fn.status == "ok")
            {
                var data = JsonConvert.SerializeObject(fn.result, _serializerSettings);
                return new OkObjectResult(data);
            }
            else
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(fn.result, _serializerSettings));
            }
        }
        [HttpGet]
        [Authorize]
        [Route("api/getMobileItemRefBillPagedList")]
        public async Task<IActionResult> getMobileItemRefBillPagedList(PagedQueryRequestDto query)
        {
            ConnectingUser cu = _appState.GetConnectingUser(Request);
            var fn = await _divCon.getRefBillMobileItemPagedList(cu, query);
            if (fn.status == "ok")
            {
                var data = JsonConvert.SerializeObject(fn.result, _serializerSettings);
                return new OkObjectResult(data);
            }
            else
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(fn.result, _serializerSettings));
            }
        }
        [HttpGet]
        [Authorize]
        [Route("api/getCustomerProfilebyACID/{ACID}")]
        public async Task<IActionResult> getCustomerProfileByAcid([FromRoute] string ACID, PagedQueryRequestDto query)
        {
            ConnectingUser cu = _appState.GetConnectingUser(Request);
            // The ACID comes before the user here, unlike the other _divCon calls, which take the
            // user first.
            var fn = await _divCon.getCustomerProfilebyACID(ACID, cu, query);
            if (fn.status == "ok")
            {
                var data = JsonConvert.SerializeObject(fn.result, _serializerSettings);
                return new OkObjectResult(data);
            }
            else
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(fn.result, _serializerSettings));
            }
        }
        #endregion
    }
}
