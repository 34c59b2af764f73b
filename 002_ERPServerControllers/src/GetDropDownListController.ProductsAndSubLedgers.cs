/*
 * Three authorized endpoints that return lookup data: a sub-ledger list, a full product list, and
 * a paged, searchable product list. Each one gets the caller from _appState using the request,
 * passes that user to the matching _DDCon query, and then reads the status of the
 * FunctionResponse. When the status is "ok", the result is serialized to JSON and returned as 200.
 * Any other status returns the serialized result as a 400.
 */
using ERPServer.DataAccess;
using ImsPosLibraryCore.Models;
using ERPServer.Options;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;

namespace ERPServer.Controllers
{
    public partial class GetDropDownListController : Controller
    {
        [HttpGet()]
        [Authorize]
        [Route("api/getSubLedgerList")]
        public async Task<IActionResult> GetSubLedgerList()
        {

            ConnectingUser _connectingUser;
            _connectingUser = _appState.GetConnectingUser(Request);

            var response = await _DDCon.getSubLedgerList(_connectingUser);
            // The check is an exact string comparison, so any status other than "ok", including
            // null, takes the BadRequest path.
            if (response.status == "ok")
            {
                // The result is serialized to a string here, so _serializerSettings decide its
                // JSON shape before MVC output formatting runs.
                var result = JsonConvert.SerializeObject(response.result, _serializerSettings);
                return new OkObjectResult(result);
            }
            else
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(response.result));
            }

        }

        [HttpPost()]
        [Authorize]
        [Route("api/getProductList")]
        public async Task<IActionResult> GetProductList([FromBody] dynamic edate)
        {

            ConnectingUser _connectingUser;
            _connectingUser = _appState.GetConnectingUser(Request);

            // EDATE is resolved on the dynamic body at runtime. A body without a date-convertible
            // EDATE fails here, not during model binding.
            DateTime DownToDate = edate.EDATE;
            FunctionResponse response =await _DDCon.getProductList(_connectingUser, DownToDate);
            if (response.status == "ok")
            {
                var result = JsonConvert.SerializeObject(response.result, _serializerSettings);
                return new OkObjectResult(result);
            }
            else
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(response.result, _serializerSettings));
            }

        }

        [HttpPost()]
        [Authorize]
        [Route("api/getProductPagedList")]
        public async Task<IActionResult> getProductPagedList([FromBody] dynamic edate,
            [FromQuery] int maxPageSize = 10, [FromQuery] int skip = 0, string searchText="")
        {

            ConnectingUser _connectingUser;
            _connectingUser = _appState.GetConnectingUser(Request);

            DateTime DownToDate = edate.EDATE;
            FunctionResponse response = await _DDCon.getProductPagedList(_connectingUser, DownToDate,maxPageSize,skip,searchText);
            if (response.status == "ok")
            {
                
                var result = JsonConvert.SerializeObject(response.result, _serializerSettings);
                return new OkObjectResult(result);
            }
            else
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(response.result, _serializerSettings));
            }

        }
    }
}
