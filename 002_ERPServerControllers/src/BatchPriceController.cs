/*
 * Serves batch-price endpoints that require an authorized user. Each action resolves the calling
 * user from the request through AppState, passes it with the request data to BatchPriceDAL, and
 * reads the dynamic reply's status field: "ok" gives a 200 response and any other value gives a
 * 400. Successful bodies are serialized with Newtonsoft using the one shared settings object.
 */
using ERPServer.DataAccess;
using ERPServer.Options;
using ImsPosLibraryCore.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;

namespace ERPServer.Controllers
{
    public class BatchPriceController : Controller
    {
        BatchPriceDAL _batchPriceDAL; 
        /// <summary>
        /// Indented formatting is applied to every body serialized by hand here; other bodies are
        /// left to the MVC output formatter.
        /// </summary>
        JsonSerializerSettings _serializerSettings;
        private AppState _appState { get; }

        public BatchPriceController(BatchPriceDAL saCon, AppState appState)
        {
            _batchPriceDAL = saCon;
            _appState = appState;
            _serializerSettings = new JsonSerializerSettings { Formatting = Newtonsoft.Json.Formatting.Indented };
        }

        [HttpGet]
        [Authorize]
        [Route("api/getAllBatchPricePagedList")]
        public async Task<IActionResult> getBatchPricePagedList([FromQuery] int currentPage,
                                                           [FromQuery] int maxResultCount,
                                                           [FromQuery] string sort,
                                                           [FromQuery] string filters)
        {
            ConnectingUser connectingUser = _appState.GetConnectingUser(Request);
            // Absent currentPage or maxResultCount query values bind as 0. The sort and filters
            // strings reach the DAL unparsed.
            dynamic dynObj = await _batchPriceDAL.getBatchPricePagedList(connectingUser, currentPage, maxResultCount, sort, filters);
            if (dynObj.status == "ok")
            {
                // Only the result member is sent on success, so the status field is dropped,
                // unlike the other three actions.
                var obj = JsonConvert.SerializeObject(dynObj.result, _serializerSettings);
                return Ok(obj);
            }
            else
            {
                return BadRequest(JsonConvert.SerializeObject(dynObj.result, _serializerSettings));
            }
        }

        [HttpPost]
        [Authorize]
        [Route("api/saveBatchPrice")]
        public async Task<IActionResult> saveBatchPrice([FromBody] FunctionRequest<TBatchPrice_Master> param)
        {
            // Any exception from user lookup or the DAL call becomes a 400 whose body is just the
            // exception message.
            try
            {
                ConnectingUser connectingUser = _appState.GetConnectingUser(Request);
                dynamic dyn = await _batchPriceDAL.saveBatchPrice(connectingUser, param);
                if (dyn.status == "ok")
                {
                    var result = JsonConvert.SerializeObject(dyn, _serializerSettings);
                    return Ok(result);
                }
                else
                {
                    // dyn.result is not serialized here, so its error body follows the MVC
                    // formatter rather than _serializerSettings.
                    return BadRequest(dyn.result);
                }
            }
            catch (Exception ex)
            {
                return BadRequest(ex.Message);
            }
        }

        [HttpPost]
        [Authorize]
        [Route("api/getBatchPrice")]
        public async Task<IActionResult> getBatchPrice([FromBody] BatchPrice_Master param)
        {
            try
            {
                ConnectingUser connectingUser = _appState.GetConnectingUser(Request);
                dynamic dyn = await _batchPriceDAL.getBatchPrice(connectingUser, param);
                if (dyn.status == "ok")
                {
                    // The whole reply, status included, is serialized and returned.
                    var result = JsonConvert.SerializeObject(dyn, _serializerSettings);
                    return Ok(result);
                }
                else
                {
                    return BadRequest(dyn.result);
                }
            }
            catch (Exception ex)
            {
                return BadRequest(ex.Message);
            }
        }

        [HttpGet]
        [Authorize]
        [Route("api/getBatchWisePrice")]
        public async Task<IActionResult> getBatchWisePrice([FromQuery] string mcode)
        {
            ConnectingUser connectingUser = _appState.GetConnectingUser(Request);
            // No try block here, so exceptions are not caught in this action.
            dynamic dynObj = await _batchPriceDAL.getBatchWisePrice(connectingUser, mcode);
            if (dynObj.status == "ok")
            {
                var obj = JsonConvert.SerializeObject(dynObj, _serializerSettings);
                return Ok(obj);
            }
            else
            {
                // On failure only the result member is serialized, in the same shape as the
                // paged-list error.
                return BadRequest(JsonConvert.SerializeObject(dynObj.result, _serializerSettings));
            }
        }
    }
}
