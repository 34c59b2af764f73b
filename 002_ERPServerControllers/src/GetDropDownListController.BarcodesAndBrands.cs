/*
 * Serves two authorized GET endpoints, one for barcode details and one for a brand list. Each
 * resolves the calling user from the request and passes it to the matching `_DDCon` query. The
 * query's `result` is then serialized to JSON with the shared settings.
 */
using DocumentFormat.OpenXml.Office2010.Excel;
using ERPServer.DataAccess;
using ERPServer.Models;
using ERPServer.Options;
using ImsPosLibraryCore.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using static Dapper.SqlMapper;

namespace ERPServer.Controllers
{
    public partial class GetDropDownListController : Controller
    {
        [HttpGet]
        [Authorize]
        [Route("api/getBCodeDetails")]
        public async Task<IActionResult> GetBCodeDetails()
        {
            // The user resolved from this request is the only input passed to the data-access
            // call.
            var connectingUser = _appState.GetConnectingUser(Request);
            dynamic response = await _DDCon.getBCodeDetails(connectingUser);
            // `response` is dynamic, so `status` is read at runtime. Any value other than "ok"
            // returns 400, but still with the serialized `result` as its body.
            return response.status == "ok"
            ? new OkObjectResult(JsonConvert.SerializeObject(response.result, _serializerSettings))
            : new BadRequestObjectResult(JsonConvert.SerializeObject(response.result, _serializerSettings));
        }

        [HttpGet]
        [Authorize]
        [Route("api/getBrandList")]
        public async Task<IActionResult> GetBrandList()
        {
            var connectingUser = _appState.GetConnectingUser(Request);
            dynamic response = await _DDCon.getBrandList(connectingUser);
            // Same status-to-HTTP mapping as the barcode endpoint.
            return response.status == "ok"
            ? new OkObjectResult(JsonConvert.SerializeObject(response.result, _serializerSettings))
            : new BadRequestObjectResult(JsonConvert.SerializeObject(response.result, _serializerSettings));
        }

    }
}
