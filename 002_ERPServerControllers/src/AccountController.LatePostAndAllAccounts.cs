/*
 * Exposes two authorized GET endpoints that read data through `_divCon` for the user making the
 * request. One reads the late-post setting and the other reads a paged account list. Both follow
 * the same path: resolve the connecting user from the request, await the data call, then map its
 * `FunctionResponse` to HTTP 200 or 400.
 */
using System;
using System.Data.SqlClient;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using ERPServer.DataAccess;
using ERPServer.Models;
using Microsoft.AspNetCore.Authorization;
using ImsPosLibraryCore.Models;
using ERPServer.Options;
using System.Net.Mail;
using ERPServer.Helper;
using System.Security.Cryptography;
namespace ERPServer.Controllers
{
    public partial class AccountController : Controller
    {
        [HttpGet]
        [Authorize]
        [Route("api/getEnableLatePost")]
        public async Task<IActionResult> getEnableLatePost()
        {
            dynamic json = new FunctionResponse
            {
                status = "error",
                result = "empty parameter"
            };

            try
            {
                // The user is resolved from the current request on every call, so the data layer
                // works for whoever sent it.
                ConnectingUser conuser = _appState.GetConnectingUser(this.Request);

                FunctionResponse fres = await _divCon.getEnableLatePost(conuser);

                json = fres;

                // The status string must equal "ok" exactly; any other value, such as "OK", gives
                // a 400.
                if (json.status == "ok")
                {
                    return new OkObjectResult(JsonConvert.SerializeObject(json));
                }
                else
                {
                    // On failure only `result` is serialized, so the client gets the message
                    // without a status field.
                    return new BadRequestObjectResult(JsonConvert.SerializeObject(json.result));
                }
            }
            catch (Exception ex)
            {
                // Any thrown exception, including one from a null response, becomes a 400 whose
                // body is the exception message.
                return new BadRequestObjectResult(JsonConvert.SerializeObject(ex.Message));
            }
        }


        [HttpGet]
        [Authorize]
        [Route("api/getAllAccountList")]
        // used to fetch all the acount 
        public async Task<IActionResult> getAllAccountList([FromQuery] bool ISSTOCKISTMASTER ,PagedQueryRequestDto options)
        {
            dynamic json = new FunctionResponse
            {
                status = "error",
                result = "empty parameter"
            };

            try
            {
                ConnectingUser conuser = _appState.GetConnectingUser(this.Request);

                // The stockist flag and paging options are passed through unchanged.
                FunctionResponse fres = await _divCon.getAllAccountList(conuser, ISSTOCKISTMASTER , options);

                json = fres;

                if (json.status == "ok")
                {
                    return new OkObjectResult(JsonConvert.SerializeObject(json));
                }
                else
                {
                    return new BadRequestObjectResult(JsonConvert.SerializeObject(json.result));
                }
            }
            catch (Exception ex)
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(ex.Message));
            }

        }







    }
}
