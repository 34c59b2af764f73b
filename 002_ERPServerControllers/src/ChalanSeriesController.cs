/*
 * Serves authorized HTTP endpoints for chalan series by resolving the calling user from the
 * request through AppState and handing that user, with the request's inputs, to ChalanSeriesDAL. A
 * DAL status of "ok" becomes a 200 response and any other status becomes a 400. Most actions
 * return text they serialize themselves with Newtonsoft.Json, while the voucher-type lookup passes
 * the result object straight to Ok.
 */
using ERPServer.DataAccess;
using ERPServer.Models.Dto;
using ERPServer.Options;
using ImsPosLibraryCore.DataAccessLayer;
using ImsPosLibraryCore.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using System.Threading.Tasks;

namespace ERPServer.Controllers
{
    [ApiController]
    public class ChalanSeriesController : ControllerBase
    {
        ChalanSeriesDAL _chalanSeriesDAL;
        JsonSerializerSettings _serializerSettings;
        AppState _appState { get; }

        public ChalanSeriesController(ChalanSeriesDAL chalanSeriesDAL, AppState appState)
        {
            _appState = appState;
            _chalanSeriesDAL = chalanSeriesDAL;
            // The settings are built once per controller instance. Indented formatting applies
            // only where they are passed to SerializeObject explicitly.
            _serializerSettings = new JsonSerializerSettings
            {
                Formatting = Newtonsoft.Json.Formatting.Indented
            };
        }

        [HttpGet]
        [Authorize]
        [Route("api/getChalanSeriesByVoucherType")]
        public async Task<IActionResult> getProductColorGroupById(string vType)
        {
            // Every action resolves the user this way first and passes it as the first argument to
            // the DAL call.
            ConnectingUser user = _appState.GetConnectingUser(Request);
            var result = await _chalanSeriesDAL.getChalanSeriesByVoucherType(user, vType);
            // The status must equal "ok" exactly. Any other value, null included, takes the
            // BadRequest branch.
            if (result.status == "ok")
            {
                return Ok(result);
            }
            else
            {
                // Only the result member goes back on failure, not the status.
                return BadRequest(result.result);
            }
        }
        [HttpGet]
        [Authorize]
        [Route("api/getAllChalanSeries")]
        public async Task<IActionResult> getAllChalanSeries()
        {
            ConnectingUser user = _appState.GetConnectingUser(Request);
            var result = await _chalanSeriesDAL.getAllChalanSeries(user);
            if (result.status == "ok")
            {
                // The whole wrapper, status included, is serialized to indented JSON text, and
                // that text becomes the response body.
                string value = JsonConvert.SerializeObject(result, _serializerSettings);
                return Ok(value);
            }
            else
            {
                return BadRequest(JsonConvert.SerializeObject(result.result, _serializerSettings));
            }
        }
        [HttpPost]
        [Authorize]
        [Route("api/saveNewChalanSeries")]
        public async Task<IActionResult> saveNewChalanSeries([FromBody] FunctionRequest<ChalanSeriesDTO> param)
        {
            ConnectingUser user = _appState.GetConnectingUser(Request);
            var result = await _chalanSeriesDAL.saveChalanSeries(user, param);
            if (result.status == "ok")
            {
                object obj = JsonConvert.SerializeObject(result, _serializerSettings);
                return Ok(obj);
            }
            else
            {
                // No settings are passed here, so this error text is not indented, unlike the
                // success branch.
                return BadRequest(JsonConvert.SerializeObject(result.result));
            }
        }
        [HttpDelete]
        [Authorize]
        [Route("api/deleteChalanSeries")]
        public async Task<IActionResult> DeleteColorGroup(string groupId)
        {
            ConnectingUser user = _appState.GetConnectingUser(Request);
            var result = await _chalanSeriesDAL.deleteChalanSeries(user, groupId);
            if (result.status == "ok")
            {
                object obj = JsonConvert.SerializeObject(result, _serializerSettings);
                return Ok(obj);
            }
            else
            {
                // As in the save action, the error text is serialized without the indented
                // settings.
                return BadRequest(JsonConvert.SerializeObject(result.result));
            }
        }
        [HttpGet]
        [Authorize]
        [Route("api/getAllChalanSeriesPagedList")]
        public async Task<IActionResult> getAllChalanSeriesPagedList([FromQuery] int currentPage, [FromQuery] int maxResultCount, [FromQuery] string sort, [FromQuery] string filters)
        {
            ConnectingUser user = _appState.GetConnectingUser(Request);
            // The query values go to the DAL unchanged, and an omitted int parameter binds as 0.
            var result = await _chalanSeriesDAL.getChalanSeriesPagedList(user, currentPage, maxResultCount, sort, filters);
            if (result.status == "ok")
            {
                // Unlike the other success branches, only result.result is serialized, so the
                // status is left out of the body.
                object value = JsonConvert.SerializeObject(result.result, _serializerSettings);
                return Ok(value);
            }
            else
            {
                return BadRequest(JsonConvert.SerializeObject(result.result, _serializerSettings));
            }
        }
        
    }
}
