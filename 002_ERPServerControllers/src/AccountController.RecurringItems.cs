/*
 * Exposes five authorized GET endpoints for recurring items, parent items, recurring item
 * categories, the last recurring date and sales users. Each one resolves the calling user from the
 * request through _appState and passes it, with any query or route values, to the matching _divCon
 * method. The FunctionResponse that comes back is serialized with the shared _serializerSettings.
 * A status of "ok" gives a 200 result and any other status gives a 400 whose body is the
 * serialized result.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using ERPServer.Models;
using ERPServer.Options;
using ERPServer.DataAccess;
using ImsPosLibraryCore.Models;
using ImsPosLibraryCore.BusinessModels;

namespace ERPServer.Controllers
{
    public partial class AccountController : Controller
    {
        [HttpGet]
        [Authorize]
        [Route("api/getParentItemListPagedList")]
        public async Task<IActionResult> getParentItemListPagedList(PagedQueryRequestDto query)
        {
            // The user is resolved again on each request and handed to the data layer, so every
            // query runs in the caller's context.
            ConnectingUser _user = _appState.GetConnectingUser(Request);
            FunctionResponse _ret = await _divCon.getParentItemListPagedList(_user, query);
            // The check is an exact string match, so any status other than "ok", including one
            // that differs only by case, falls through to the 400 branch.
            if (_ret.status == "ok")
            {
                var jsonStr = JsonConvert.SerializeObject(_ret.result, _serializerSettings);
                return new OkObjectResult(jsonStr);
            }
            return new BadRequestObjectResult(JsonConvert.SerializeObject(_ret.result, _serializerSettings));
        }

        [HttpGet]
        [Authorize]
        [Route("api/getRecurringItemPagesList")]
        public async Task<IActionResult> getRecurringItemPagesList(PagedQueryRequestDto options)
        {
            ConnectingUser _user = _appState.GetConnectingUser(Request);
            FunctionResponse _ret = await _divCon.getRecurringItemPagesList(_user, options);
            if (_ret.status == "ok")
            {
                var jsonStr = JsonConvert.SerializeObject(_ret.result, _serializerSettings);
                return new OkObjectResult(jsonStr);
            }
            return new BadRequestObjectResult(JsonConvert.SerializeObject(_ret.result, _serializerSettings));
        }

        [HttpGet]
        [Authorize]
        [Route("api/getRecurringItemCatList")]
        public async Task<IActionResult> getRecurringItemCatList()
        {
            ConnectingUser _user = _appState.GetConnectingUser(Request);
            // Takes no paging or filter input, so the whole category list comes back in one
            // response.
            var _ret = await _divCon.getRecurringItemCatList(_user);
            if (_ret.status == "ok")
            {
                var jsonStr = JsonConvert.SerializeObject(_ret.result, _serializerSettings);
                return new OkObjectResult(jsonStr);
            }
            return new BadRequestObjectResult(JsonConvert.SerializeObject(_ret.result, _serializerSettings));
        }

        [HttpGet]
        
        [Authorize]
        [Route("api/getLastRecurringDate/{MCODE}/{TRNAC}")]
        public async Task<IActionResult> getLastRecurringDate(string MCODE, string TRNAC)
        {
            ConnectingUser _user = _appState.GetConnectingUser(Request);
            var _ret = await _divCon.getLastRecurringDate(_user, MCODE, TRNAC);
            if (_ret.status == "ok")
            {
                // On success the whole FunctionResponse is serialized, status included, while the
                // other endpoints here send only its result. Clients must read the value from the
                // result field.
                var jsonStr = JsonConvert.SerializeObject(_ret, _serializerSettings);
                return new OkObjectResult(jsonStr);
            }
            return new BadRequestObjectResult(JsonConvert.SerializeObject(_ret.result, _serializerSettings));
        }

        [HttpGet]
       
        [Authorize]
        [Route("api/getSalesUserList")]
        public async Task<IActionResult> getSalesUserList(PagedQueryRequestDto options)
        {
            ConnectingUser _user = _appState.GetConnectingUser(Request);
            // Paging options are bound from request values, just as in the two paged item
            // endpoints above.
            FunctionResponse _ret = await _divCon.getSalesUserList(_user, options);
            if (_ret.status == "ok")
            {
                var jsonStr = JsonConvert.SerializeObject(_ret.result, _serializerSettings);
                return new OkObjectResult(jsonStr);
            }
            return new BadRequestObjectResult(JsonConvert.SerializeObject(_ret.result, _serializerSettings));
        }
    }
}
