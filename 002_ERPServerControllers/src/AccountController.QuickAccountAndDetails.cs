/*
 * Two authorized POST endpoints resolve the calling user from the request, pass the raw JSON body
 * to _divCon, and map its reply by status: "ok" returns 200 with the whole reply serialized,
 * anything else returns 400.
 */
using System.Threading.Tasks;
using ERPServer.DataAccess;
using ERPServer.Options;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;

namespace ERPServer.Controllers;

public partial class AccountController : Controller
{
    [Authorize]
    [HttpPost]
    [Route("api/saveQuickAccount")]
    public async Task<IActionResult> saveQuickAccount([FromBody] object param)
    {
        var connectingUser = _appState.GetConnectingUser(Request);
        dynamic data = await _divCon.saveQuickAccount(connectingUser, param);
        // data is dynamic, so status and result are looked up at runtime; a reply without them
        // throws instead of failing to compile.
        if (data.status == "ok")
        {
            var data1 = JsonConvert.SerializeObject(data, _serializerSettings);
            return new OkObjectResult(data1);
        }
     
       
        // Only result is sent back on failure, serialized without _serializerSettings.
        return new BadRequestObjectResult(JsonConvert.SerializeObject(data.result));
    }
    
    [Authorize]
    [HttpPost]
    [Route("api/getDetailsOfAccount")]
    public async Task<IActionResult> getDetailsOfAccount([FromBody] object param)
    {
        var connectingUser = _appState.GetConnectingUser(Request);
        // Same flow as saveQuickAccount, with the same ok and failure shapes.
        dynamic data = await _divCon.getDetailsOfAccount(connectingUser, param);
        if (data.status == "ok")
        {
            var data1 = JsonConvert.SerializeObject(data, _serializerSettings);
            return new OkObjectResult(data1);
        }
     
       
        return new BadRequestObjectResult(JsonConvert.SerializeObject(data.result));
    }

    
}
