/*
 * Serves HTTP endpoints for listing, paging, fetching and saving organization types, each
 * requiring an authorized caller. Every action follows the same path: it resolves the connecting
 * user from the request through AppState, passes that user and the request input to
 * OrganizationTypeDAL, then maps the returned status to a 200 or 400 response. Response bodies are
 * serialized to JSON text with Newtonsoft before being wrapped in the result object.
 */
using ERPServer.DataAccess;
using ERPServer.Models.Dto;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Microsoft.AspNetCore.Authorization;
using ERPServer.Options;
using Microsoft.Extensions.Configuration;
using Microsoft.AspNetCore.SignalR;
using Hangfire;
using ERPServer.Models;
using ImsPosLibraryCore.Models;

using System;
using System.Data.Common;
using System.Data.SqlClient;
using System.Threading.Tasks;


namespace ERPServer.Controllers
{
    public class OrganizationTypeController : Controller
    {
        private OrganizationTypeDAL _OrganizationTypeCon;
        /// <summary>
        /// Built once in the constructor with indented formatting and reused by the success
        /// branches of every action.
        /// </summary>
        private JsonSerializerSettings _serializerSettings;
        private AppState _appState { get; }
        public OrganizationTypeController(OrganizationTypeDAL organizationTypeCon, AppState appState)
        {
            _OrganizationTypeCon = organizationTypeCon;
            _appState = appState;
            _serializerSettings = new JsonSerializerSettings
            {
                Formatting = Formatting.Indented
            };
        }
        [HttpGet]
        [Authorize]
        [Microsoft.AspNetCore.Mvc.Route("api/getAllOrganizationTypeList")]
        public async Task<IActionResult> getAllOrganizationTypeList()
        {
            // The caller's identity is taken from the current request and passed into every DAL
            // call.
            ConnectingUser connectingUser = _appState.GetConnectingUser(Request);


            var result = await _OrganizationTypeCon.getOrganizationTypeList(connectingUser);
            // Only the exact, case-sensitive string "ok" counts as success; any other status goes
            // to the 400 branch.
            if (result.status == "ok")
            {
                // The payload is turned into a string here, so the client receives this
                // pre-serialized text rather than an object for MVC to format.
                var fResult = JsonConvert.SerializeObject(result.result, _serializerSettings);
                return new OkObjectResult(fResult);
            }
            else
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(result.result, _serializerSettings));
            }
        }

        [HttpGet]
        [Authorize]
        [Microsoft.AspNetCore.Mvc.Route("api/getAllOrganizationTypePagedList")]
        public async Task<IActionResult> getAllOrganizationTypePagedList([FromQuery] int currentPage, [FromQuery] int maxResultCount, [FromQuery] string sort, [FromQuery] string filters)
        {
            ConnectingUser connectingUser = _appState.GetConnectingUser(Request);

            // Paging, sort and filter values go to the DAL unchanged; if a query value is missing,
            // the int parameters bind to 0 and the strings to null.
            var result = await _OrganizationTypeCon.getOrganizationTypePagedList(connectingUser, currentPage, maxResultCount, sort, filters);
            if (result.status == "ok")
            {
                var fResult = JsonConvert.SerializeObject(result.result, _serializerSettings);
                return new OkObjectResult(fResult);
            }
            else
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(result.result, _serializerSettings));
            }
        }


        [Authorize]
        [HttpPost]
        [Microsoft.AspNetCore.Mvc.Route("api/getOrganizationType")]
        public async Task<IActionResult> getOrganizationType([FromBody] object queryObj)
        {
            // Only this action catches exceptions, so any failure in resolving the user or
            // querying comes back as a 400 carrying just the exception message.
            try
            {
                ConnectingUser connectingUser = _appState.GetConnectingUser(Request);

                var result = await _OrganizationTypeCon.getOrganizationType(connectingUser, queryObj);
                if (result.status == "ok")
                {
                    // The whole result, status included, is serialized here, whereas the list
                    // endpoints send only result.result.
                    var fResult = JsonConvert.SerializeObject(result, _serializerSettings);
                    return new OkObjectResult(fResult);
                }
                else
                {
                    // Unlike the success path, this error body is serialized without the indented
                    // settings.
                    return new BadRequestObjectResult(JsonConvert.SerializeObject(result.result));
                }
            }
            catch (Exception ex)
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(ex.Message));
            }
        }

        [HttpPost]
        [Authorize]
        [Microsoft.AspNetCore.Mvc.Route("api/saveOrganizationType")]
        public async Task<IActionResult> saveOrganizationType([FromBody] RequestDto<OrganizationTypeMasterDto> param)
        {
            ConnectingUser connectingUser = _appState.GetConnectingUser(Request);

            var res = await _OrganizationTypeCon.saveOrganizationType(connectingUser, param);

            if (res.status == "ok")
            {

                // As in getOrganizationType, the client gets the full response object rather than
                // only its result field.
                var result = JsonConvert.SerializeObject(res, _serializerSettings);
                return new OkObjectResult(result);
            }
            else
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(res.result));
            }

        }
    }
}
