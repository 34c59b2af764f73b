/*
 * Two authorized GET endpoints fetch field definitions: one for route reports by prefix, one for
 * dynamic menus by menu name. Each resolves the calling user from the request, asks the data
 * layer, and maps the returned status to a 200 or a 400 response.
 */
using ERPServer.DataAccess;
using ERPServer.Models;
using ERPServer.Options;
using ImsPosLibraryCore.BusinessModels;
using ImsPosLibraryCore.DataAccessLayer;
using ImsPosLibraryCore.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using System.Threading.Tasks;

namespace ERPServer.Controllers;

public partial class ReportsController : Controller
{
    [HttpGet]
    [Authorize]
    [Route("api/GetRouteReportFields/{prefix}")]
    public async Task<IActionResult> GetRouteReportFields(string prefix)
    {
        ConnectingUser connectingUser = this._appState.GetConnectingUser(this.Request);
        // The result is dynamic, so its status and result members are bound at runtime.
        dynamic result = this._con.getRoutesFields(connectingUser, prefix);
        if ((result.status == "ok"))
        {
            // On success the whole result object, including its status, is serialized with the
            // controller's shared settings.
            string dataToSerialize = JsonConvert.SerializeObject(result, this._serializerSettings);
            return new OkObjectResult(dataToSerialize);
        }
        else
        {
            // On failure only the inner payload is sent, serialized with default settings.
            return new BadRequestObjectResult(JsonConvert.SerializeObject(result.result));
        }
    }

    [HttpGet]
    [Authorize]
    [Route("api/GetDynamicMenuFields/{menuName}")]
    public async Task<IActionResult> GetDynamicMenuFields(string menuName)
    {
        ConnectingUser connectingUser = this._appState.GetConnectingUser(this.Request);
        dynamic result = this._con.getDynamicMenuFields(connectingUser, menuName);
        // Any status other than "ok" takes the 400 branch.
        if ((result.status == "ok"))
        {
            string dataToSerialize = JsonConvert.SerializeObject(result, this._serializerSettings);
            return new OkObjectResult(dataToSerialize);
        }
        else
        {
            return new BadRequestObjectResult(JsonConvert.SerializeObject(result.result));
        }
    }
}
