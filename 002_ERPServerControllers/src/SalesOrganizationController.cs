/*
 * Exposes authenticated HTTP endpoints that list, page, fetch and save sales organizations. Each
 * action resolves the connecting user from the request through AppState and passes it, with the
 * request arguments, to SalesOrganizationDAL. The DAL's status decides the response: "ok" gives
 * 200 with a pre-serialized JSON string, and any other value gives 400.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using ERPServer.DataAccess;
using ERPServer.Options;
using ImsPosLibraryCore.BusinessModels;
using ImsPosLibraryCore.Models;
using Newtonsoft.Json;
using ERPServer.Models.Dto;
using ERPServer.Models;

namespace ERPServer.Controllers
{
    public class SalesOrganizationController : Controller
    {

        /// <summary>
        /// Data-access object that runs every query and save; it is injected and shared by all
        /// actions.
        /// </summary>
        SalesOrganizationDAL _SalesOrganizationCon;
        JsonSerializerSettings _serializerSettings;
        AppState _appState { get; }

        public SalesOrganizationController(SalesOrganizationDAL salesOrganizationCon, AppState appState)
        {
            _SalesOrganizationCon = salesOrganizationCon;
            _appState = appState;
            // Indented output is used on most serializations, but some 400 bodies below are
            // serialized without these settings.
            _serializerSettings = new JsonSerializerSettings { Formatting = Formatting.Indented };
        }

        [HttpGet]
        [Microsoft.AspNetCore.Authorization.Authorize]
        [Route("api/getAllSalesOrganizationList")]
        public async Task<IActionResult> getAllSalesOrganizationList()
        {

            ConnectingUser connectingUser = _appState.GetConnectingUser(Request);

            // Only queryResult.result is serialized here, so the status wrapper never reaches the
            // client.
            var queryResult = await _SalesOrganizationCon.getSalesOrganizationList(connectingUser);
            if (queryResult.status == "ok")
            {
                var returnVariable = JsonConvert.SerializeObject(queryResult.result, _serializerSettings);
                return new OkObjectResult(returnVariable);
            }
            else
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(queryResult.result, _serializerSettings));
            }


        }

        [HttpGet]
        [Microsoft.AspNetCore.Authorization.Authorize]
        [Route("api/getAllSalesOrganizationPagedList")]
        public async Task<IActionResult> getAllSalesOrganizationPagedList([FromQuery] int currentPage, [FromQuery] int maxResultCount, [FromQuery] string sort, [FromQuery] string filters)
        {

            ConnectingUser connectingUser = _appState.GetConnectingUser(Request);

            // Paging, sort and filter values pass through unchecked; absent query parameters bind
            // as 0 for the integers and null for the strings.
            var queryResult = await _SalesOrganizationCon.getSalesOrganizationPagedList(connectingUser, currentPage, maxResultCount, sort, filters);
            if (queryResult.status == "ok")
            {
                var returnVariable = JsonConvert.SerializeObject(queryResult.result, _serializerSettings);
                return new OkObjectResult(returnVariable);
            }
            else
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(queryResult.result, _serializerSettings));
            }
        }

        [Microsoft.AspNetCore.Authorization.Authorize]
        [HttpPost]
        [Route("api/getSalesOrganization")]
        public async Task<IActionResult> getSalesOrganization([FromBody] object queryObj)
        {
            // Only this action catches exceptions; in the other actions a thrown exception
            // propagates out of the controller.
            try
            {
                ConnectingUser connectingUser = _appState.GetConnectingUser(Request);

                // queryObj is an untyped body, so interpreting its shape is left to the DAL.
                var queryResult = await _SalesOrganizationCon.getSalesOrganization(connectingUser, queryObj);
                if (queryResult.status == "ok")
                {
                    // Unlike the list endpoints, the whole response object including status is
                    // serialized, not just result.
                    var returnVariable = JsonConvert.SerializeObject(queryResult, _serializerSettings);

                    return new OkObjectResult(returnVariable);
                }
                else
                {
                    return new BadRequestObjectResult(JsonConvert.SerializeObject(queryResult.result));
                }
            }
            catch (Exception ex)
            {
                // The exception message alone becomes the 400 body, serialized as a JSON string.
                return new BadRequestObjectResult(JsonConvert.SerializeObject(ex.Message));
            }

        }

        [HttpPost]
        [Microsoft.AspNetCore.Authorization.Authorize]
        [Route("api/saveSalesOrganization")]
        public async Task<IActionResult> saveSalesOrganization([FromBody] RequestDto<SalesOrganizationDto> param)
        {
            ConnectingUser connectingUser = _appState.GetConnectingUser(Request);


            // The whole request DTO is passed, not only the inner SalesOrganizationDto.
            FunctionResponse result = await _SalesOrganizationCon.saveSalesOrganization(connectingUser, param);

            if (result.status == "ok")
            {
                var strData = JsonConvert.SerializeObject(result, _serializerSettings);
                return new OkObjectResult(strData);
            }
            
            // Reached for any status other than "ok"; only result is returned, unindented.
            return new BadRequestObjectResult(JsonConvert.SerializeObject(result.result));

        }
    }
}
