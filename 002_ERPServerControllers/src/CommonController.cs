/*
 * Serves an authorized endpoint that lists check-in invoice records from RMD_TRNMAIN for the
 * connecting user. When the request body's mode is "query", it asks CommonDal for the records and
 * returns 200 if the call reports "ok"; every other outcome returns 400.
 */
using ERPServer.DataAccess;
using ERPServer.Options;
using ImsPosLibraryCore.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using System.Data.Common;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Threading.Tasks;

namespace ERPServer.Controllers
{
    public partial class CommonController : Controller
    {
        private readonly CommonDal _commonDal;
        private JsonSerializerSettings _serializerSettings;
        private AppState _appState { get; }
        public CommonController(CommonDal cDal, AppState appState)
        {
            _commonDal = cDal;
            _appState = appState;
            _serializerSettings = new JsonSerializerSettings
            {
                Formatting = Formatting.Indented
            };
        }

        [Route("api/queryTrnMainList")]
        [Authorize]
        [HttpGet]
        public async Task<IActionResult> queryTrnMainList([FromBody] dynamic query)
        {
            var user = _appState.GetConnectingUser(this.Request);
            // Starts as an error, so a null body or any mode other than "query" ends in a 400 with
            // "invalid mode".
            dynamic retData = new FunctionResponse
            {
                status = "error",
                result = "invalid mode"
            };
            if(query != null && query.mode == "query")
            {
                 // Passes "*" for all columns, check-in invoice as the voucher type, and null for
                 // the last argument.
                 retData = await _commonDal.getItemList(user,"RMD_TRNMAIN","*",new VoucherTypeClass { VoucherType = VoucherTypeEnum.CHECKIN_INVOICE},null);
                if(retData.status == "ok")
                {
                    return new OkObjectResult(retData);
                }
            }
           
            // Sends only the result part as a JSON string, for example "invalid mode" in quotes,
            // not the status.
            return new BadRequestObjectResult(JsonConvert.SerializeObject(retData.result));
        }
    }
}
