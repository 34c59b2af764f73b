/*
 * Exposes authorized HTTP endpoints for sales hierarchy data. Each action gets the calling user's
 * connection from the shared AppState, passes it with any request values to SalesHierarchyDAL, and
 * maps the returned status to a 200 or 400 response. The response body is the result already
 * turned into JSON text by Newtonsoft. Only getSalesHierarchy catches exceptions.
 */
using System;
using System.Threading.Tasks;
using ERPServer.DataAccess;
using ERPServer.Options;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Authorization;
using Newtonsoft.Json;
using Microsoft.AspNetCore.Mvc;

namespace ERPServer.Controllers
{
    public class SalesHierarchyController : Controller
    {
        private SalesHierarchyDAL _SalesHierarchyCon;
        private readonly AppState _appState;
        /// <summary>
        /// Built once per controller instance with indented formatting. Used for every success body
        /// and for the error bodies of the three GET list endpoints.
        /// </summary>
        private JsonSerializerSettings _serializerSettings;

        public SalesHierarchyController(SalesHierarchyDAL salesHierarchyCon, AppState appState)
        {
            _SalesHierarchyCon = salesHierarchyCon;
            _appState = appState;
            _serializerSettings = new JsonSerializerSettings
            {
                Formatting = Newtonsoft.Json.Formatting.Indented
            };
        }

        [HttpGet]
        [Authorize]
        [Route("api/getAllSalesHierarchyList")]
        public async Task<IActionResult> getAllSalesHierarchyList()
        {
            // The connection is derived from the incoming Request, so the DAL works in the calling
            // user's context. It must be resolved before the DAL call.
            var conn = _appState.GetConnectingUser(Request);
            var result = await _SalesHierarchyCon.getSalesHierarchyList(conn);
            // Any status other than exactly "ok" (a case-sensitive comparison) falls to
            // BadRequest, which still returns the DAL's result payload.
            if ((result.status == "ok"))
            {
                var serializeObj = JsonConvert.SerializeObject(result.result, _serializerSettings);
                return Ok(serializeObj);
            }
            else
            {
                return BadRequest(JsonConvert.SerializeObject(result.result, _serializerSettings));
            }
        }

        [HttpGet]
        [Authorize]
        [Route("api/getAllSalesHierarchyParentList")]
        public async Task<IActionResult> getAllSalesHierarchyParentList()
        {
            var conn = _appState.GetConnectingUser(Request);
            var result = await _SalesHierarchyCon.getSalesHierarchyParent(conn);
            if ((result.status == "ok"))
            {
                var serializeObj = JsonConvert.SerializeObject(result.result, _serializerSettings);
                return Ok(serializeObj);
            }
            else
            {
                return BadRequest(JsonConvert.SerializeObject(result.result, _serializerSettings));
            }
        }

        [HttpGet]
        [Authorize]
        [Route("api/getAllSalesHierarchyPagedList")]
        public async Task<IActionResult> getAllSalesHierarchyPagedList([FromQuery] int currentPage, [FromQuery] int maxResultCount, [FromQuery] string sort, [FromQuery] string filters)
        {
            var conn = _appState.GetConnectingUser(Request);
            // Query values go through unchecked, and interpreting them is left to the DAL. If
            // absent, currentPage and maxResultCount bind as 0, and sort and filters bind as null.
            var result = await _SalesHierarchyCon.getSalesHierarchyPagedList(conn, currentPage, maxResultCount, sort, filters);
            if ((result.status == "ok"))
            {
                var serializeObj = JsonConvert.SerializeObject(result.result, _serializerSettings);
                return Ok(serializeObj);
            }
            else
            {
                return BadRequest(JsonConvert.SerializeObject(result.result, _serializerSettings));
            }
        }

        [Authorize]
        [HttpPost]
        [Route("api/getSalesHierarchy")]
        public async Task<IActionResult> getSalesHierarchy([FromBody] object queryObj)
        {
            // A failure here, including inside the DAL call, becomes a 400 whose body is the
            // exception message serialized as a JSON string. The other actions let exceptions
            // propagate.
            try
            {
                var conn = _appState.GetConnectingUser(Request);
                var result = await _SalesHierarchyCon.getSalesHierarchy(conn, queryObj);

                if ((result.status == "ok"))
                {
                    // Unlike the list endpoints, this serializes the whole result object, status
                    // included, not only result.result.
                    var serializeObj = JsonConvert.SerializeObject(result, _serializerSettings);
                    return Ok(serializeObj);
                }
                else
                {
                    // The error body uses default serializer settings, so it is not indented like
                    // the success body.
                    return BadRequest(JsonConvert.SerializeObject(result.result));
                }
            }
            catch (Exception ex)
            {
                return BadRequest(JsonConvert.SerializeObject(ex.Message));
            }
        }

        [HttpPost]
        [Authorize]
        [Route("api/saveSalesHierarchy")]
        public async Task<IActionResult> saveSalesHierarchy([FromBody] ERPServer.Models.RequestDto<ERPServer.Models.Dto.SalesHierarchyDto> param)
        {
            var conn = _appState.GetConnectingUser(Request);
            // The bound body, a RequestDto wrapping a SalesHierarchyDto, is handed to the DAL with
            // no checks here.
            var result = await _SalesHierarchyCon.saveSalesHierarchy(conn, param);
            if ((result.status == "ok"))
            {
                // As in getSalesHierarchy, the whole result object is serialized rather than only
                // its result member.
                var serializeObj = JsonConvert.SerializeObject(result, _serializerSettings);
                return Ok((serializeObj));
            }
            else
            {
                return BadRequest(JsonConvert.SerializeObject(result.result));
            }
        }
    }
}
