/*
 * Two authorized endpoints resolve the connecting user from the request and pass it, with the
 * caller's input, to the data layer in _divCon. They then turn the returned FunctionResponse into
 * HTTP results. A status of "ok" gives 200 with the whole response serialized. Any other status
 * gives 400 with only its result. A thrown exception gives 400 with its message.
 */
using System;
using System.Threading.Tasks;
using ImsPosLibraryCore.Models;
using ERPServer.DataAccess;
using ERPServer.Options;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;

namespace ERPServer.Controllers
{
    public partial class AccountController : Controller
    {
        #region Account

        [Authorize]
        [HttpPost]
        [Route("api/getAccount")]
        public async Task<IActionResult> getAccount([FromBody] object queryObj)
        {
            try
            {
                var connectingUser = _appState.GetConnectingUser(this.Request);
                //----------------------------------------------------------------
                var result = await  _divCon.getAccount(connectingUser,queryObj);
                
                // Only the exact string "ok" counts as success.
                if (result.status == "ok")
                    return new OkObjectResult(JsonConvert.SerializeObject(result, _serializerSettings)); ;

                return new BadRequestObjectResult(JsonConvert.SerializeObject(result.result)); ;
            }
            catch (Exception e)
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(e.Message));
            }
            
        }      
        #endregion
        #region GetAccount Parents
        [HttpGet]
        [Authorize]
        [Route("api/getParents")]
        public async Task<IActionResult> GetParents(string acid)
        {
            // The response is preset so an empty acid returns "empty parameter" without calling
            // the data layer.
            FunctionResponse response = new FunctionResponse() { status = "error", result = "empty parameter" };
            if (string.IsNullOrEmpty(acid)) return new BadRequestObjectResult(JsonConvert.SerializeObject(response.result));
            try
            {
                var connectingUser = _appState.GetConnectingUser(this.Request);
                response = await _divCon.getParents(connectingUser, acid);
                // This serializes without _serializerSettings, unlike getAccount.
                if (response.status == "ok") return new OkObjectResult(JsonConvert.SerializeObject(response));
                else return new BadRequestObjectResult(JsonConvert.SerializeObject(response.result));
            }
            catch (Exception ex)
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(ex.Message));
            }
            
            #endregion
        }
    }
}
