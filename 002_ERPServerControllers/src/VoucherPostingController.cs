/*
 * Handles late voucher posting through two authorized POST endpoints, one that queries postings by
 * form and one that saves a posting. Both take the caller from AppState and an untyped JSON body
 * and pass them to VoucherLatePostingDAL. The result is serialized with Newtonsoft before it is
 * returned: on status "ok" the whole result goes back as indented JSON with 200, and otherwise
 * only its result field goes back with 400.
 */
using ERPServer.DataAccess;
using ERPServer.Options;
using ImsPosLibraryCore.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;

namespace ERPServer.Controllers
{
    public class VoucherPostingController : Controller
    {
        VoucherLatePostingDAL vLCon;
        private AppState _appState { get; }
        /// <summary>
        /// Built once in the constructor with indented formatting, these settings apply only to
        /// success bodies, while error bodies use default settings.
        /// </summary>
        JsonSerializerSettings _serializerSettings;


        public VoucherPostingController(VoucherLatePostingDAL _vLCon, AppState appState)
        {
            vLCon = _vLCon;
            _appState = appState;
            _serializerSettings = new JsonSerializerSettings
            {
                Formatting = Newtonsoft.Json.Formatting.Indented
            };
        }



        [Authorize]
        [HttpPost]
        [Route("api/getIndLateVoucherPosts")]
        public async Task<IActionResult> VoucherPostFormWise([FromBody] object queryObj)
        {
            try
            {
                ConnectingUser conectingUser = _appState.GetConnectingUser(this.Request);
                var result=await vLCon.getVoucherPostFormWise(conectingUser, queryObj);
                if (result.status == "ok")
                {
                    return new OkObjectResult(JsonConvert.SerializeObject(result, _serializerSettings));
                }
                else
                {
                    return new BadRequestObjectResult(JsonConvert.SerializeObject(result.result));
                }

            }
            catch (Exception e)
            {
                // Any exception becomes a 400 whose body is the message serialized as a JSON
                // string.
                return new BadRequestObjectResult(JsonConvert.SerializeObject(e.Message));
            }
        }

        [HttpPost]
        [Authorize]
        [Route("api/saveVocuherPost")]
        public async Task<IActionResult> saveVoucherPost([FromBody] object param)
        {
            // This action has no try/catch, so an exception from the user lookup or the save
            // propagates out of the action to the framework.
            ConnectingUser conectingUser = _appState.GetConnectingUser(this.Request);
            var result=await vLCon.saveVoucherPost(conectingUser, param);
            if (result.status == "ok")
            {
                return new OkObjectResult(JsonConvert.SerializeObject(result, _serializerSettings));
            }
            else
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(result.result));
            }
        }

    }
}
