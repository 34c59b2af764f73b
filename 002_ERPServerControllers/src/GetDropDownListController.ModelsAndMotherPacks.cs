/*
 * Two authorized GET endpoints get the calling user from the request, ask the shared drop-down
 * data access object for a list, and turn its dynamic reply into JSON. Both follow the same path:
 * the reply's status string picks a 200 or 400 response, and in either case the reply's result is
 * serialized with the controller's shared settings.
 */
using System;
using System.Security.Claims;
using System.Threading.Tasks;
using ERPServer.DataAccess;
using ERPServer.Models;
using ERPServer.Options;
using ImsPosLibraryCore.DataAccessLayer;
using ImsPosLibraryCore.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Microsoft.IdentityModel.Tokens;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ERPServer.Controllers
{
    public partial class GetDropDownListController : Controller
    {

        #region  GetModelList
        [HttpGet, Authorize, Route("api/getModelList")]
        public async Task<IActionResult> GetModelList()
        {
            ConnectingUser _cUser = _appState.GetConnectingUser(this.Request);
            // The reply is dynamic, so its status and result members are bound only at run time.
            dynamic mdl = await _DDCon.getModelList(_cUser);
            // Only the exact string "ok" counts as success; any other status goes to the bad
            // request branch.
            if (mdl.status == "ok")
            {
                // The result is serialized to a JSON string first, and that string becomes the
                // response value.
                var onjResult = JsonConvert.SerializeObject(mdl.result, _serializerSettings);
                return new OkObjectResult(onjResult);
            }
            else
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(mdl.result, _serializerSettings));
            };           
        }
        #endregion

        #region  GetMotherPackList
        [HttpGet, Authorize, Route("api/getMotherPackList")]
        public async Task<IActionResult> GetMotherPackList()
        {
            ConnectingUser _cUser = _appState.GetConnectingUser(this.Request);
            // Same flow as GetModelList, with the mother pack query.
            dynamic mdl = await _DDCon.getMotherPack(_cUser);
            if (mdl.status == "ok")
            {
                var onjResult = JsonConvert.SerializeObject(mdl.result, _serializerSettings);
                return new OkObjectResult(onjResult);
            }
            else
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(mdl.result, _serializerSettings));
            };
        }
        #endregion

    }
}
