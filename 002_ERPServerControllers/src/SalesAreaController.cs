/*
 * Exposes three authorized HTTP endpoints for sales areas: a paged list query, plus POST calls
 * that save or fetch one TSalesAreaHierarchy. Each action resolves the calling user from the
 * request through AppState and passes it with the inputs to SalesAreaDAL. A DAL status of "ok"
 * maps to a 200 response and any other status to a 400. Successful results are serialized to
 * indented JSON strings before being wrapped.
 */
using ERPServer.DataAccess;
using ERPServer.Models.DataTables;
using ERPServer.Options;
using ImsPosLibraryCore.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;

namespace ERPServer.Controllers
{
    public class SalesAreaController : Controller
    {
        private SalesAreaDAL _SalesAreaDAL;
        private AppState _appState { get; }
        private JsonSerializerSettings _serializerSettings;
        public SalesAreaController(SalesAreaDAL saCon, AppState appState)
        {
            _SalesAreaDAL = saCon;

            _appState = appState;

            //Setting for proper json format.
            _serializerSettings = new JsonSerializerSettings
            {
                Formatting = Formatting.Indented
            };
        }

        #region GET API
        [HttpGet, Authorize]
        [Route("api/getAllSalesAreaPagedList")]
        public async Task<IActionResult> getSalesAreaList([FromQuery] int currentPage, [FromQuery] int maxResultCount, [FromQuery] string sort, [FromQuery] string filters)
        {
            ConnectingUser user = _appState.GetConnectingUser(Request);

            // rtn is dynamic, so status and result are bound at runtime, and this action has no
            // try/catch, so exceptions from the user lookup or the DAL leave the method.
            dynamic rtn = await _SalesAreaDAL.getSalesAreaPagedList(user, currentPage, maxResultCount, sort, filters);

            if (rtn.status == "ok")
            {
                // Only rtn.result is serialized here, while the POST actions serialize the whole
                // rtn including its status.
                var data = JsonConvert.SerializeObject(rtn.result, _serializerSettings);

                return new OkObjectResult(data);
            }
            else
            {
                var data = JsonConvert.SerializeObject(rtn.result, _serializerSettings);

                return new BadRequestObjectResult(data);
            }
        }
        #endregion

        #region POST API
        [HttpPost, Authorize]
        [Route("api/saveSalesArea")]
        public async Task<IActionResult> saveSalesArea([FromBody] FunctionRequest<TSalesAreaHierarchy> param)
        {
            try
            {
                ConnectingUser user = _appState.GetConnectingUser(Request);

                var rtn = await _SalesAreaDAL.saveSalesArea(user, param);

                if (rtn.status == "ok")
                {
                    // The whole DAL reply is serialized, so the client sees both status and
                    // result.
                    var payload = JsonConvert.SerializeObject(rtn, _serializerSettings);
                    return Ok(payload);
                }
                else
                {
                    // On failure rtn.result is handed over unserialized, leaving its formatting to
                    // MVC.
                    return BadRequest(rtn.result);
                }
            }
            catch (Exception e)
            {
                // Any exception from the user lookup or the DAL becomes a 400 carrying only the
                // exception message.
                return BadRequest(e.Message);
            }
        }

        /// <summary>
        /// The lookup uses POST, so the search key arrives in the body as a TSalesAreaHierarchy.
        /// </summary>
        [HttpPost, Authorize]
        [Route("api/getSalesArea")]
        public async Task<IActionResult> getSalesArea([FromBody] TSalesAreaHierarchy param)
        {
            try
            {
                ConnectingUser user = _appState.GetConnectingUser(Request);

                var rtn = await _SalesAreaDAL.getSalesArea(user, param);

                if (rtn.status == "ok")
                {
                    var payload = JsonConvert.SerializeObject(rtn, _serializerSettings);
                    return Ok(payload);
                }
                else
                {
                    return BadRequest(rtn.result);
                }
            }
            catch (Exception e)
            {
                return BadRequest(e.Message);
            }
        }
        #endregion
    }
}
