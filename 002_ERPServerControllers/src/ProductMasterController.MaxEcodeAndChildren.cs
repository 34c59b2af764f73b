/*
 * Exposes two authorized GET endpoints that resolve the calling user from the request, pass it
 * with the route values to _PDCon, and return 200 when the returned status is "ok" or 400
 * otherwise, serializing with the shared _serializerSettings.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Authorization;
using Newtonsoft.Json;
using ERPServer.DataAccess;
using ERPServer.Options;
using ERPServer.Models;
using ImsPosLibraryCore.Models;

namespace ERPServer.Controllers
{
    public partial class ProductMasterController : Controller
    {
        [HttpGet]
        [Authorize]
        [Route("api/getMaxECode/{mcode}/{fcode}")]
        public async Task<IActionResult> getMaxECode(string mcode, int fcode)
        {
            ConnectingUser UserDetails = _appState.GetConnectingUser(Request);
            dynamic result = await _PDCon.getMaxECode(UserDetails, mcode, fcode);
            // Only the inner result payload is serialized here, so the status field is not sent to
            // the client.
            if (result.status == "ok") return Ok(JsonConvert.SerializeObject(result.result, _serializerSettings));
            else return BadRequest(JsonConvert.SerializeObject(result.result, _serializerSettings));
        }

        [HttpGet]
        [Authorize]
        [Route("api/getChildrenGrpAndItem/{mcode}")]
        public async Task<IActionResult> getChildrenGrpAndItem(string mcode)
        {
            ConnectingUser UserDetails = _appState.GetConnectingUser(Request);
            dynamic result = await _PDCon.getChildrenGrpAndItem(UserDetails, mcode);
            // Unlike getMaxECode, the whole result object, status included, is serialized in both
            // branches.
            if (result.status == "ok") return Ok(JsonConvert.SerializeObject(result, _serializerSettings));
            else return BadRequest(JsonConvert.SerializeObject(result, _serializerSettings));
        }
    }
}
