/*
 * Exposes authorized HTTP endpoints for reading and saving branches. Every action resolves the
 * connecting user from the current request through AppState, hands it with the request's data to
 * BranchDAL, and maps the DAL response: status "ok" becomes 200, and anything else becomes 400.
 * Bodies are JSON strings built with Newtonsoft.
 */
using DocumentFormat.OpenXml.Drawing;
using ERPServer.DataAccess;
using ERPServer.Models;
using ERPServer.Options;
using ImsPosLibraryCore.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;

namespace ERPServer.Controllers
{
    public class BranchController : Controller
    {
        BranchDAL _BrnchCon;
        JsonSerializerSettings _serializerSettings;
        private AppState _appState { get; }
        public BranchController(BranchDAL brnchCon, AppState appState)
        {
            _BrnchCon = brnchCon;
            _appState = appState;

            // These settings are built once and shared by the actions, but only the success paths
            // and the list error paths use them, so the other error bodies are compact rather than
            // indented.
            _serializerSettings = new JsonSerializerSettings
            {
                Formatting = Newtonsoft.Json.Formatting.Indented,
            };
        }


        [HttpGet]
        [Authorize]
        [Route("api/getAllBranchList")]
        public async Task<IActionResult> getBranchList()
        {
            // The user is taken from this request and passed to the DAL, so the lookup runs in
            // that user's context.
            ConnectingUser _dbContext = _appState.GetConnectingUser(this.Request);

            var response = await _BrnchCon.getBranchList(_dbContext);
            if (response.status == "ok")
            { 
                // Only response.result is serialized here, without the status wrapper that
                // getBranch and saveBranch return.
                var result = JsonConvert.SerializeObject(response.result, _serializerSettings);
                return new OkObjectResult(result);
            }
            else
            {
                return BadRequest(JsonConvert.SerializeObject(response.result, _serializerSettings));
            }
        }

        /// <summary>
        /// This overload of getBranchList has its own route and fetches a paged company list; C#
        /// tells the two apart by their parameter lists.
        /// </summary>
        [HttpGet]
        [Authorize]
        [Route("api/getAllCompanyPagedList")]
        public async Task<IActionResult> getBranchList([FromQuery] int currentPage, [FromQuery] int maxResultCount, [FromQuery] string sort, [FromQuery] string filters)
        {
            ConnectingUser _dbContext = _appState.GetConnectingUser(this.Request);

            // The paging, sort and filter values go to the DAL unchecked, so zero, negative or
            // missing values are handled only there.
            var response = await _BrnchCon.getCompanyPagedList(_dbContext, currentPage, maxResultCount, sort, filters);
            if (response.status == "ok")
            { 
                var result = JsonConvert.SerializeObject(response.result, _serializerSettings);
                return new OkObjectResult(result);
            }
            else
            {
                return BadRequest(JsonConvert.SerializeObject(response.result, _serializerSettings));
            }
        }

        [Authorize]
        [HttpPost]
        [Route("api/getBranch")]
        public async Task<IActionResult> getBranch([FromBody] object queryObj)
        {
            // Only this action catches exceptions, returning just the exception message with a
            // 400.
            try
            {
                ConnectingUser _dbContext = _appState.GetConnectingUser(this.Request);

                var response = await _BrnchCon.getBranch(_dbContext, queryObj);
                if (response.status == "ok")
                {
                    // The whole response, status included, is serialized, not just its result.
                    var result = JsonConvert.SerializeObject(response, _serializerSettings);
                    return new OkObjectResult(result);
                }
                else
                {
                    return BadRequest(JsonConvert.SerializeObject(response.result));
                }
            }
            catch (Exception ex) {
                return BadRequest(JsonConvert.SerializeObject(ex.Message));
            }
        }


        [HttpPost]
        [Authorize]
        [Route("api/saveBranch")]
        public async Task<IActionResult> saveBranch([FromBody] RequestDto<Branch> param)
        {
            ConnectingUser _dbContext = _appState.GetConnectingUser(this.Request);

            // The Branch travels inside RequestDto, which is passed to the DAL unchanged.
            var response = await _BrnchCon.saveBranch(_dbContext, param);
            if (response.status == "ok")
            {
                var result = JsonConvert.SerializeObject(response, _serializerSettings);
                return new OkObjectResult(result);
            }
            else
            {
                return BadRequest(JsonConvert.SerializeObject((response.result)));
            }
        }
    }
}
