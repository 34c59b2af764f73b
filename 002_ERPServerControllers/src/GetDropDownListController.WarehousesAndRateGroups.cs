/*
 * Four authorized GET endpoints each follow the same path: resolve the calling user from the
 * request, await the matching _DDCon query for that user, then turn the reply into a JSON string
 * with the shared _serializerSettings. A status of "ok" gives a 200 response and anything else a
 * 400. The endpoints differ in payload: the reason-group and all-division warehouse endpoints send
 * only the reply's result, while the warehouse and PType endpoints send the whole reply, status
 * included.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using ImsPosLibraryCore.Models;

namespace ERPServer.Controllers
{
    public partial class GetDropDownListController : Controller
    {
        [HttpGet][Authorize]
        [Route("api/getRGroupList")]
        public async Task<IActionResult> GetRGroupList()
        {
            // The user built from the request is the only input each _DDCon query receives.
            ConnectingUser connectingUser = _appState.GetConnectingUser(Request);
            dynamic response = await _DDCon.getRGroupList(connectingUser);
            // The reply is dynamic, so status is bound at run time; any value other than exactly
            // "ok" falls through to the 400 branch.
            if (response.status == "ok")
            {
                var returnObj = JsonConvert.SerializeObject(response.result, _serializerSettings);
                return new OkObjectResult(returnObj);
            }
            // On failure the body is still the serialized result, not the status.
            return new BadRequestObjectResult(JsonConvert.SerializeObject(response.result, _serializerSettings));
        }

        [HttpGet][Authorize]
        [Route("api/getWarehouseList")]
        public async Task<IActionResult> GetWarehouseList()
        {
            ConnectingUser connectingUser = _appState.GetConnectingUser(Request);
            var response = await _DDCon.getWarehouseList(connectingUser);
            if (response.status == "ok")
            {
                // The whole reply is serialized here, so clients see its status alongside the
                // data.
                var returnObj = JsonConvert.SerializeObject(response, _serializerSettings);
                return new OkObjectResult(returnObj);
            }
            return new BadRequestObjectResult(JsonConvert.SerializeObject(response, _serializerSettings));
        }

        [HttpGet][Authorize]
        [Route("api/getAllDivWarehouseList")]
        public async Task<IActionResult> getAllDivWarehouseList()
        {
            ConnectingUser connectingUser = _appState.GetConnectingUser(Request);
            var response = await _DDCon.getAllDivWarehouseList(connectingUser);
            if (response.status == "ok")
            {
                // Only result is sent, matching GetRGroupList rather than GetWarehouseList.
                var returnObj = JsonConvert.SerializeObject(response.result, _serializerSettings);
                return new OkObjectResult(returnObj);
            }
            return new BadRequestObjectResult(JsonConvert.SerializeObject(response.result, _serializerSettings));
        }


        [HttpGet]
        [Authorize]
        [Route("api/getPType")]
        public async Task<IActionResult> GetPTypeList()
        {
            ConnectingUser connectingUser = _appState.GetConnectingUser(Request);
            dynamic response = await _DDCon.getPTypeList(connectingUser);
            if (response.status == "ok")
            {
                // As in GetWarehouseList, the full reply is sent, not just its result.
                var returnObj = JsonConvert.SerializeObject(response, _serializerSettings);
                return new OkObjectResult(returnObj);
            }
            return new BadRequestObjectResult(JsonConvert.SerializeObject(response, _serializerSettings));
        }
    }
}
