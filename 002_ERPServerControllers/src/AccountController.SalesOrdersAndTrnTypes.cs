using ImsPosLibraryCore.Models;
using ERPServer.DataAccess;
using ERPServer.Options;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Security.Claims;
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.FileProviders.Physical;
using Microsoft.AspNetCore.StaticFiles;
using Microsoft.Extensions.FileProviders;
using Newtonsoft.Json;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json.Linq;
using ImsPosLibraryCore.DataAccessLayer;
using System.Diagnostics.CodeAnalysis;
using PDFCreator;
using ERPServer.Models;

namespace ERPServer.Controllers
{
    /// <summary>
    /// Sales-order, transaction-type and late-post endpoints; each returns the data-access result
    /// as JSON on "ok" and only its result field in a bad request otherwise.
    /// </summary>
    public partial class AccountController : Controller
    {
        #if false // declared in AccountController.cs
        private AppState _appState { get; }
        private AccountDal _divCon;
        private JsonSerializerSettings _serializerSettings;
        #endif

        #region GetRCode
        [HttpGet]
        [Authorize]
        [Route("api/getSOfromRCode/{rcode}")]
        public async Task<IActionResult> GETSOFROMROUTE(string rcode)
        {
            // This default is overwritten before it is read, so it never reaches the caller.
            dynamic response = new FunctionResponse { status = "error", result = "empty parameter" };
            try
            {
                ConnectingUser connectingUser = _appState.GetConnectingUser(Request);
                FunctionResponse functionResponse = await _divCon.getSOFromRoute(connectingUser, rcode);
                response = functionResponse;
                // Only the exact string "ok" counts as success; any other status, including null,
                // goes to the bad-request branch.
                if (response.status == "ok")
                {
                    // The full response is serialized without _serializerSettings, unlike the
                    // other two endpoints, so output formatting can differ.
                    return new OkObjectResult(JsonConvert.SerializeObject(response));
                }
                else return new BadRequestObjectResult(JsonConvert.SerializeObject(response.result));


            }
            catch (Exception ex)
            {
                // Failures in user lookup or data access return the exception message as a bad
                // request instead of a server error.
                return new BadRequestObjectResult(JsonConvert.SerializeObject(ex.Message));
            }
        }
        #endregion

        #region GetTrnType
        [HttpGet]
        [Authorize]
        [Route("api/getTrnType")]
        public async Task<IActionResult> TransactionType()
        {
            // With no try/catch here, an exception from the user lookup or data access propagates
            // out of the action.
            ConnectingUser connectingUser = _appState.GetConnectingUser(Request);
            FunctionResponse functionResponse = await _divCon.getTransactionType(connectingUser);
            if (functionResponse.status == "ok")
            {
                string response = JsonConvert.SerializeObject(functionResponse, _serializerSettings);
                return new OkObjectResult(response);
            }
            return new BadRequestObjectResult(JsonConvert.SerializeObject(functionResponse.result));
        }
        #endregion
        #region Late Post
        [Authorize]
        [HttpPost]
        [Route("api/saveEnableLatePost")]
        public async Task<IActionResult> saveEnableLatePost([FromBody] object param)
        {
            ConnectingUser connectingUser = _appState.GetConnectingUser(Request);
            dynamic response;
            // The body is passed on as an untyped object; its shape is checked only by the
            // data-access call.
            FunctionResponse functionResponse = await _divCon.saveEnableLatePost(connectingUser,param);
            response = functionResponse;
            if (response.status == "ok")
            {
                string result = JsonConvert.SerializeObject(response, _serializerSettings);
                return new OkObjectResult(result);
            }
            else return new BadRequestObjectResult(JsonConvert.SerializeObject(response.result));
        }
        #endregion
    }
}
