/*
 * Exposes HTTP endpoints for sales area types. Each endpoint resolves the calling user from the
 * request through the app state, passes that user and the request data to the data-access object,
 * and maps the returned status to a response. A status of "ok" gives 200 with a JSON string, and
 * any other status gives 400 with the serialized result field.
 */
using System;
using System.Threading.Tasks;
using ERPServer.DataAccess;
using ERPServer.Models.Dto;
using ERPServer.Options;
using ImsPosLibraryCore.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;

namespace ERPServer.Controllers
{
    public class SalesAreaTypeController : Controller
    {
        private SalesAreaTypeDAL _SalesAreaTypeCon;

        private JsonSerializerSettings _serializerSettings;

        private AppState _appState { get; }

        public SalesAreaTypeController(SalesAreaTypeDAL salesAreaTypeCon, AppState appState)
        {
            _SalesAreaTypeCon = salesAreaTypeCon;
            _appState = appState;
            // Indented formatting applies only where these settings are passed in; the error
            // branches of getSalesAreaType and saveSalesAreaType serialize without them, so those
            // bodies come out compact.
            _serializerSettings = new JsonSerializerSettings
            {
                Formatting = Formatting.Indented,
            };
        }

        [HttpGet, Authorize]
        [Route("api/getAllParentSalesAreaTypeCode")]
        public async Task<IActionResult> getAllParentSalesAreaTypeCode()
        {
            ConnectingUser conUsr = _appState.GetConnectingUser(Request);
            var result = await _SalesAreaTypeCon.getParentSalesAreaTypeCode(conUsr);

            if (result.status == "ok")
            {
                // Only the inner result is serialized here, whereas getSalesAreaType and
                // saveSalesAreaType return the whole response object, status included. Ok receives
                // an already-serialized string, not an object.
                string a = JsonConvert.SerializeObject(result.result, _serializerSettings);
                return Ok(a);
            }
            else
            {
                return BadRequest(JsonConvert.SerializeObject(result.result, _serializerSettings));
            }
        }

        [HttpGet, Authorize]
        [Route("api/getAllSalesAreaTypePagedList")]
        public async Task<IActionResult> getAllSalesAreaTypePagedList([FromQuery] int currentPage, [FromQuery] int maxResultCount, [FromQuery] string sort, [FromQuery] string filters)
        {
            ConnectingUser conUsr = _appState.GetConnectingUser(Request);
            // The paging, sort and filter values are forwarded unchecked; absent query values bind
            // to 0 for the ints and null for the strings.
            var result = await _SalesAreaTypeCon.getSalesAreaTypePagedList(conUsr, currentPage, maxResultCount, sort, filters);

            if (result.status == "ok")
            {
                string a = JsonConvert.SerializeObject(result.result, _serializerSettings);
                return Ok(a);
            }
            else
            {
                return BadRequest(JsonConvert.SerializeObject(result.result, _serializerSettings));
            }
        }

        [Authorize, HttpPost, Route("api/getSalesAreaType")]
        public async Task<IActionResult> getSalesAreaType([FromBody] Object queryObj)
        {
            // This is the only endpoint that catches exceptions, so a failure in the user lookup
            // or the data access becomes a 400 carrying just the exception message.
            try
            {
                ConnectingUser conUsr = _appState.GetConnectingUser(Request);
                var result = await _SalesAreaTypeCon.getSalesAreaType(conUsr, queryObj);

                if (result.status == "ok")
                {
                    string a = JsonConvert.SerializeObject(result, _serializerSettings);
                    return Ok(a);
                }
                else
                {
                    return BadRequest(JsonConvert.SerializeObject(result.result));
                }
            }catch (Exception ex)
            {
                return BadRequest(JsonConvert.SerializeObject(ex.Message));
            }
        }

        [HttpPost, Authorize]
        [Route("api/saveSalesAreaType")]
        public async Task<IActionResult> saveSalesAreaType([FromBody] FunctionRequest<SalesAreaTypeDto> param)
        {
            ConnectingUser conUsr = _appState.GetConnectingUser(Request);
            // The body is forwarded as bound, and only the returned status decides between 200 and
            // 400.
            FunctionResponse result = await _SalesAreaTypeCon.saveSalesAreaType(conUsr, param);

            if (result.status == "ok")
            {
                string a = JsonConvert.SerializeObject(result, _serializerSettings);
                return Ok(a);
            }
            else
            {
                return BadRequest(JsonConvert.SerializeObject(result.result));
            }
        }
    }
}
