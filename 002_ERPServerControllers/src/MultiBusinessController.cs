/*
 * Exposes two authorized HTTP endpoints, a paged item-and-stock list and a pricing lookup. Each
 * resolves the calling user from the request through AppState, passes that user with the request
 * data to MultiBusinessDAL, and turns the DAL's FunctionResponse into a response. A status of "ok"
 * gives 200, and anything else gives 400 with the DAL's result serialized as a JSON string.
 */
using ERPServer.DataAccess;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Cors;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using JsonConvert = Newtonsoft.Json.JsonConvert;
using ERPServer.Models;
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.Configuration;
using Microsoft.AspNetCore.Http;
using ERPServer.Options;
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.Caching.Memory;
using ERPServer.Models.DataTables;
using Microsoft.AspNetCore.Authentication.JwtBearer;

namespace ERPServer.Controllers
{
    /// <summary>
    /// Api for Shop & Stock data
    /// </summary>
    public class MultiBusinessController : Controller
    {
        /// <summary>
        /// Dependancy Injection
        /// </summary>
        /// <param name="multiBusinessDAL">Shop DAL layer class for Server.API</param>
        /// <param name="appState">Global app setting</param>
        public MultiBusinessController(MultiBusinessDAL multiBusinessDAL, AppState appState)
        {
            // Both dependencies come from dependency injection and are kept for use by each
            // request this controller instance handles.
            _multiBusinessDal = multiBusinessDAL;
            _appState = appState;
            _serializerSettings = new JsonSerializerSettings { Formatting = Formatting.Indented };
        }
        private MultiBusinessDAL _multiBusinessDal;
        private Newtonsoft.Json.JsonSerializerSettings _serializerSettings;
        private AppState _appState { get; }

        /// <summary>
        /// All four route segments are required, while paging, sort and filters come from the query
        /// string, for example
        /// /api/multiBusinessitem/1/All/AB/W1?currentPage=1&amp;maxResultCount=20.
        /// </summary>
        [Route("api/multiBusinessitem/{showstockqty}/{supcode}/{prefix}/{warehouse}")]
        [Authorize]
        [HttpGet]
        public async Task<IActionResult> getMenuitemWithStockPagedList(
            int showstockqty, 
            string? supcode,
            string prefix,
            string warehouse,
            [FromQuery] int currentPage,
            [FromQuery] int maxResultCount,
            [FromQuery] string? sort,
            [FromQuery] string? filters,
        object OrderBy = null)
        {
            // The resolved user is passed into the DAL call below.
            ImsPosLibraryCore.Models.ConnectingUser user = _appState.GetConnectingUser(this.Request);

            ImsPosLibraryCore.Models.FunctionResponse result = new ImsPosLibraryCore.Models.FunctionResponse { status = "error", result = "invalid mode" };
            // The check ignores case, so "All", "ALL" or "all" all reach the DAL as "%" instead of
            // a supplier code.
            if (supcode.ToLower() == "all") supcode = "%";
            result = await _multiBusinessDal.multiBusinessitem(user, currentPage, maxResultCount, sort, filters, null, supcode, prefix, showstockqty, warehouse);
            String ss_result = JsonConvert.SerializeObject(result);
            // The comparison is exact and case-sensitive, so any other status value, including
            // null, falls through to 400.
            if (result.status == "ok")
            {
                // Only the inner result payload is returned here, not the status wrapper.
                return new OkObjectResult(result.result);
            }
            else
            {
                return BadRequest(Newtonsoft.Json.JsonConvert.SerializeObject(result.result));
            }
        }

        [Authorize]
        [HttpPost]
        [Route("api/getPricingDetails")]
        public async Task<IActionResult> getPricingDetail([FromBody] getPriceModel param)
        {
            // The try covers both user resolution and the DAL call, so any exception from either
            // becomes a 400 carrying only the exception message.
            try
            {

                ImsPosLibraryCore.Models.ConnectingUser user = _appState.GetConnectingUser(this.Request);
                
                ImsPosLibraryCore.Models.FunctionResponse result = new ImsPosLibraryCore.Models.FunctionResponse();
                result = await _multiBusinessDal.getPricingDetail(user, param);
                if (result.status == "ok")
                {
                    // Unlike the paged list endpoint, this returns the whole FunctionResponse,
                    // status included.
                    return new OkObjectResult(result);
                }
                else
                {
                    return BadRequest(JsonConvert.SerializeObject(result.result));
                }
            }
            catch (Exception ex)
            {
                return BadRequest(JsonConvert.SerializeObject(ex.Message));
            }
        }

      

    }
}
