/*
 * Passes an untyped JSON POST body and the calling user to the data layer's bill-format update,
 * then returns the serialized outcome.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using ERPServer.DataAccess;
using ERPServer.Models;
using Newtonsoft.Json;
using ImsPosLibraryCore.Models;

namespace ERPServer.Controllers
{
    public partial class AccountController : Controller
    {
        [HttpPost]
        public async Task<IActionResult> UpdateBillFormats([FromBody] dynamic companyObj)
        {
            var connectingUser = _appState.GetConnectingUser(Request);
            var result = await _divCon.updateBillFormats(connectingUser, companyObj);
            // Only an exact "ok" status succeeds and returns the whole result with the shared
            // settings; any other status returns just its inner result as 400.
            if (result.status == "ok") return Ok(JsonConvert.SerializeObject(result, _serializerSettings));
            else return BadRequest(JsonConvert.SerializeObject(result.result));
        }
    }
}
