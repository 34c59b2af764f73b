/*
 * Serves five authorised GET endpoints that return paged or filtered dropdown lookups for brand
 * codes, product codes, settlement modes, merchandisers and DM merchandisers. Every action follows
 * the same path: it resolves the calling user from the request through _appState, then passes that
 * user and the query to the matching _DDCon method. Whatever status comes back decides the HTTP
 * response. The actions share only the injected _appState, _DDCon and _serializerSettings and hold
 * no state between calls.
 */
using Microsoft.AspNetCore.Mvc;
using ImsPosLibraryCore.Models;
using ImsPosLibraryCore.Core;
using Microsoft.AspNetCore.Cors;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.AspNetCore.StaticFiles;
using Microsoft.AspNetCore.Authorization;
using Microsoft.IdentityModel.Tokens;
using System.Security.Cryptography;
using System;
using System.Threading.Tasks;
using Newtonsoft.Json;
using ERPServer.DataAccess;
using ERPServer.Options;
using ERPServer.Models;

namespace ERPServer.Controllers
{
    public partial class GetDropDownListController : Controller
    {
        /// <summary>
        /// Brand codes are paged by the query. The Authorize attribute requires an authenticated
        /// caller before the body runs.
        /// </summary>
        [HttpGet]
        [RouteAttribute("api/getBrandCodePagedList")]
        [Authorize]
        public async Task<IActionResult> getBrandCodePagedList(PagedQueryRequestDto query)
        {
            // The user is resolved first because every _DDCon lookup takes it alongside the query.
            ConnectingUser cUser = _appState.GetConnectingUser(this.Request);
            FunctionResponse res = await _DDCon.getBrandCodePagedList(cUser, query);
            // String equality is exact and case-sensitive, so "OK", null or any other status falls
            // through to BadRequest.
            if(res.status == "ok")
            {
                // The result is serialized with _serializerSettings here, and the resulting string
                // is what Ok returns.
                string x = JsonConvert.SerializeObject(res.result, _serializerSettings);
                return Ok(x);
            }
            // The failure body is serialized with default settings, not _serializerSettings, so
            // its formatting can differ from success responses.
            return BadRequest(JsonConvert.SerializeObject(res.result));
        }
        /// <summary>
        /// Same flow for product codes, delegating to _DDCon.getProductCodePagedList.
        /// </summary>
        [HttpGet]
        [RouteAttribute("api/getProductCodePagedList")]
        [Authorize]
        public async Task<IActionResult> getProductCodePagedList(PagedQueryRequestDto query)
        {
            ConnectingUser cUser = _appState.GetConnectingUser(this.Request);
            FunctionResponse res = await _DDCon.getProductCodePagedList(cUser, query);
            if(res.status == "ok")
            {
                string x = JsonConvert.SerializeObject(res.result, _serializerSettings);
                return Ok(x);
            }
            return BadRequest(JsonConvert.SerializeObject(res.result));
        }
        /// <summary>
        /// Settlement modes also take a PagedQueryRequestDto, even though the route has no "Paged"
        /// in its name.
        /// </summary>
        [HttpGet]
        [RouteAttribute("api/getSettlementModeList")]
        [Authorize]
        public async Task<IActionResult> getSettlementModeList(PagedQueryRequestDto query)
        {
            ConnectingUser cUser = _appState.GetConnectingUser(this.Request);
            FunctionResponse res = await _DDCon.getSettlementModeList(cUser, query);
            if(res.status == "ok")
            {
                string x = JsonConvert.SerializeObject(res.result, _serializerSettings);
                return Ok(x);
            }
            return BadRequest(JsonConvert.SerializeObject(res.result));
        }
         /// <summary>
         /// Same flow for merchandisers, delegating to _DDCon.getMerchandiserPagedList.
         /// </summary>
         [HttpGet]
        [RouteAttribute("api/getMerchandiserPagedList")]
        [Authorize]
        public async Task<IActionResult> getMerchandiserPagedList(PagedQueryRequestDto query)
        {
            ConnectingUser cUser = _appState.GetConnectingUser(this.Request);
            FunctionResponse res = await _DDCon.getMerchandiserPagedList(cUser, query);
            if(res.status == "ok")
            {
                string x = JsonConvert.SerializeObject(res.result, _serializerSettings);
                return Ok(x);
            }
            return BadRequest(JsonConvert.SerializeObject(res.result));
        }

         /// <summary>
         /// DM merchandisers use their own data call but the identical success and failure
         /// handling.
         /// </summary>
         [HttpGet]
        [RouteAttribute("api/getDMMerchandiserPagedList")]
        [Authorize]
        public async Task<IActionResult> getDMMerchandiserPagedList(PagedQueryRequestDto query)
        {
            ConnectingUser cUser = _appState.GetConnectingUser(this.Request);
            FunctionResponse res = await _DDCon.getDMMerchandiserPagedList(cUser, query);
            if(res.status == "ok")
            {
                string x = JsonConvert.SerializeObject(res.result, _serializerSettings);
                return Ok(x);
            }
            return BadRequest(JsonConvert.SerializeObject(res.result));
        }
    }
}
