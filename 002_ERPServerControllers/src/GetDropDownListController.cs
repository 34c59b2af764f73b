/*
 * Serves dropdown data over two authorized GET endpoints by resolving the calling user from the
 * request, asking the data-access layer for units or main-category lists, and turning the returned
 * status into a 200 or 400 response. Both endpoints share one indented JSON setting and send the
 * JSON text as the response body.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Authorization;
using ERPServer.DataAccess;
using ERPServer.Options;
using Newtonsoft.Json;
using Microsoft.Data.SqlClient;
using Dapper;
using ClosedXML.Excel;
using ImsPosLibraryCore.Models;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;

namespace ERPServer.Controllers
{
    public partial class GetDropDownListController : Controller
    {
        private GetDropDownListDal _DDCon;

        private JsonSerializerSettings _serializerSettings;

        private AppState _appState { get; }

        public GetDropDownListController(GetDropDownListDal ddCon, AppState appState)
        {
            _DDCon = ddCon;
            _appState = appState;
            // One settings instance is reused by both endpoints, so changing it changes the output
            // of each.
            _serializerSettings = new JsonSerializerSettings() { Formatting = Formatting.Indented };
        }

        //Get Unit List
        [HttpGet]
        [Authorize]
        [Route("api/getUnits")]
        public async Task<IActionResult> GetUnits()
        {
            // The user comes from the current request, so the data layer can query for that user.
            ConnectingUser connectingDbName = _appState.GetConnectingUser(Request);
            dynamic response = await _DDCon.getUnits(connectingDbName);
            // Because response is dynamic, status and result are resolved at runtime; any status
            // other than "ok" yields a 400.
            if (response.status == "ok")
            {
                // Only the result payload is serialized here; the status is dropped.
                var result = JsonConvert.SerializeObject(response.result, _serializerSettings);
                return new OkObjectResult(result);
            }
            else 
            {
                var result = JsonConvert.SerializeObject(response.result, _serializerSettings);
                return new BadRequestObjectResult(result);
            }
        }

        //Get MCatList
        [HttpGet]
        [Authorize]
        [Route("api/getMCatList")]
        public async Task<IActionResult> GetMCatList()
        {
            ConnectingUser connectingDbName = _appState.GetConnectingUser(Request);
            dynamic response = await _DDCon.getMCatList(connectingDbName);
            if (response.status == "ok")
            {
                // Unlike GetUnits, the whole response object is serialized, so clients receive
                // status alongside the data.
                var result = JsonConvert.SerializeObject(response, _serializerSettings);
                return new OkObjectResult(result);
            }
            else
            {
                var result = JsonConvert.SerializeObject(response, _serializerSettings);
                return new BadRequestObjectResult(result);
            }
        }
    }
}
