/*
 * Exposes authorized GET endpoints that read account data for the calling user. Each action
 * resolves the connecting user from the request through _appState, passes it with any route or
 * query values to the matching _divCon call, and branches on the returned status. A status of
 * exactly "ok" yields a 200 whose body is the result already serialized to a JSON string with the
 * shared _serializerSettings. Any other status yields a 400 carrying the serialized result, so
 * callers read error details from the same field.
 */
using System;
using System.Data.SqlClient;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using ERPServer.DataAccess;
using ERPServer.Models;
using ERPServer.Options;
using ImsPosLibraryCore.Models;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;

namespace ERPServer.Controllers
{
    public partial class AccountController : Controller
    {
        [HttpGet]
        [Microsoft.AspNetCore.Authorization.Authorize]
        [Route("api/getAccountAutomationGSTRate")]
        public async Task<IActionResult> getAccountAutomationGSTRate([FromQuery] string ACID, [FromQuery] string PARENT)
        {
            // ACID and PARENT are passed through unchecked; a query value that is absent arrives
            // as null and is handed to _divCon as is.
            ConnectingUser UserDetail = _appState.GetConnectingUser(this.Request);
            var response = await _divCon.getAccountAutomationGSTRate(UserDetail, ACID, PARENT);
            if (response.status == "ok")
            {
                var result = JsonConvert.SerializeObject(response.result, _serializerSettings);
                return new OkObjectResult(result);
            }

            return new BadRequestObjectResult(JsonConvert.SerializeObject(response.result, _serializerSettings));
        }
        [HttpGet]
        [Microsoft.AspNetCore.Authorization.Authorize]
        [Route("api/getNewValues/{mcode}")]
        public async Task<IActionResult> GetNewValuesForAccount(string mcode)
        {
            ConnectingUser UserDetail = _appState.GetConnectingUser(this.Request);

            var response = await _divCon.getNewValueForAccount(UserDetail, mcode);
            if (response.status == "ok")
            {
                // Unlike the other actions, success here serializes the whole response object,
                // status included, not only its result; the failure branch still sends result
                // alone.
                var result = JsonConvert.SerializeObject(response, _serializerSettings);
                return new OkObjectResult(result);
            }

            return new BadRequestObjectResult(JsonConvert.SerializeObject(response.result, _serializerSettings));
        }


        /// <summary>
        /// Returns the account list without paging; the getAccountPagedList actions below take a
        /// PagedQueryRequestDto for paged reads.
        /// </summary>
        [HttpGet]
        [Microsoft.AspNetCore.Authorization.Authorize]
        [Route("api/getAccountList")]
        public async Task<IActionResult> Get()
        {
            ConnectingUser UserDetail = _appState.GetConnectingUser(this.Request);
            var response = await _divCon.getAccountList(UserDetail);

            if (response.status == "ok")
            {
                var result = JsonConvert.SerializeObject(response.result, _serializerSettings);
                return new OkObjectResult(result);
            }

            return new BadRequestObjectResult(JsonConvert.SerializeObject(response.result, _serializerSettings));
        }

        [HttpGet]
        [Microsoft.AspNetCore.Authorization.Authorize]
        [Route("api/getAccountPagedList")]
        public async Task<IActionResult> getAccountPagedList(PagedQueryRequestDto options)
        {
            ConnectingUser UserDetail = _appState.GetConnectingUser(this.Request);

            var response = await _divCon.getAccountPagedList(UserDetail, options);

            if (response.status == "ok")
            {
                var result = JsonConvert.SerializeObject(response.result, _serializerSettings);
                return new OkObjectResult(result);
            }

            return new BadRequestObjectResult(JsonConvert.SerializeObject(response.result, _serializerSettings));
        }

        /// <summary>
        /// Shares its name with the previous action as an overload; the distinct route template,
        /// not the method name, decides which one a request reaches.
        /// </summary>
        [HttpGet]
        [Microsoft.AspNetCore.Authorization.Authorize]
        [Route("api/getAccountPagedListByMapId/{key}/{mapId}")]
        public async Task<IActionResult> getAccountPagedList(PagedQueryRequestDto options,
          [FromRoute] string key, [FromRoute] string mapId)
        {
            ConnectingUser UserDetail = _appState.GetConnectingUser(this.Request);

            // Case-insensitive match: "Master" or "MASTER" gives true, while any other key, such
            // as "detail", gives false; the flag goes to _divCon alongside mapId.
            bool status = key.ToLower() == "master";

            var response = await _divCon.getAccountPagedListByMapId(UserDetail, options, mapId, status);

            if (response.status == "ok")
            {
                var result12 = JsonConvert.SerializeObject(response.result, _serializerSettings);
                return new OkObjectResult(result12);
            }

            return new BadRequestObjectResult(JsonConvert.SerializeObject(response.result, _serializerSettings));
        }
    }

}
