/*
 * Returns starting values for a new product under the given mcode to an authorized caller,
 * serializing the whole result on success or only its inner result as a bad request otherwise.
 */
using ImsPosLibraryCore.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using System.Threading.Tasks;

namespace ERPServer.Controllers
{
    public partial class ProductMasterController : Controller
    {
        [HttpGet]
        [Authorize]
        [Route("api/getInitialValuesForNewProduct/{mcode}")]
        public async Task<IActionResult> GetInitialValuesForNewProduct(string mcode)
        {
            // The caller's identity is read from the request and passed to the data call.
            ConnectingUser User = _appState.GetConnectingUser(Request);
            dynamic result = await _PDCon.getInitialValuesForNewProduct(User, mcode);
            // Success depends only on status being "ok"; any other status takes the bad-request
            // path.
            if (result.status == "ok") { return new OkObjectResult(JsonConvert.SerializeObject(result, _serializerSettings)); }
            else { return new BadRequestObjectResult(JsonConvert.SerializeObject(result.result, _serializerSettings)); }
        }

    }
}
