/*
 * Exposes authorized HTTP endpoints for e-way bill data. Each action creates a fresh EwayCreate,
 * resolves the calling user from the request through the injected AppState, awaits one EwayCreate
 * call, and turns that call's status field into a 200 or 400 response. Apart from AppState and the
 * indented serializer settings, no state survives between requests. Any exception raised along the
 * way is caught and returned as a 400 carrying the exception message.
 */
using ERPServer.Models;
using ERPServer.Options;
using ImsPosLibraryCore.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace ERPServer.Controllers
{
    [ApiController]
    public class EwayController : ControllerBase
    {
        /// <summary>
        /// Shared application state, used here only to map each incoming request to its
        /// ConnectingUser.
        /// </summary>
        private AppState _appState;
        private JsonSerializerSettings _serializerSettings;
        public EwayController(AppState appState)
        {
            _appState = appState;
            // Indented output is applied only to successful response bodies; failure bodies are
            // serialized with default formatting.
            _serializerSettings = new JsonSerializerSettings { Formatting = Formatting.Indented };
        }

       

        [HttpGet]
        [Authorize]
        [Route("api/getAllTodaysEwayBills")]
        public async Task<IActionResult> AllTodaysEway()
        {
            try
            {
                EwayCreate u = new EwayCreate();
                ConnectingUser connectingUser = _appState.GetConnectingUser(Request);
                // The result is dynamic, so the status lookup below binds at runtime; if the
                // member is absent, the binder throws and the catch block turns that into a 400.
                dynamic User = await u.getAllTodayEwayList(connectingUser);
                // On success the whole response object is serialized, but on failure only its
                // result member is sent back.
                if (User.status == "ok")
                    return new OkObjectResult(JsonConvert.SerializeObject(User, _serializerSettings));
                else
                    return new BadRequestObjectResult(JsonConvert.SerializeObject(User.result));

            }
            catch (Exception er)
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(er.Message));
            }
        }

        [HttpPost]
        [Authorize]
        [Route("api/getEwayJSONBill")]
        public async Task<IActionResult> getEwayBill([FromBody] EwayParam param)
        {
            try
            {
                ConnectingUser connectingUser = _appState.GetConnectingUser(Request);
                EwayCreate u = new EwayCreate();
                // Only param.data.vchrno reaches queryEway, so a body without data throws and ends
                // in the catch block.
                FunctionResponse User = await u.queryEway(param.data.vchrno, connectingUser);
                // The inner response is wrapped as a JSON string inside a new response whose
                // status is always "ok", whatever queryEway reported, so clients must read the
                // nested status.
                return new OkObjectResult(
                    new FunctionResponse
                    {
                        status = "ok",
                        result = JsonConvert.SerializeObject(User)
                    });
            }
            catch (Exception er)
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(er.Message));
            }
        }

        [HttpPost]
        [Authorize]
        [Route("api/getEwayFromDateRange")]
        public async Task<IActionResult> GetEwayFromDateRange([FromBody] dynamic param)
        {
            try
            {
                // These dynamic-to-DateTime conversions throw if the JSON values cannot convert,
                // and that ends in the catch block as a 400.
                DateTime from = param.data.from;
                DateTime to = param.data.to;
                string type = param.data.type;

                // Rejects a range whose start is later than its end; a range with equal dates
                // passes.
                if (from > to)
                    return new BadRequestObjectResult(JsonConvert.SerializeObject("To-Date is greather than From-date"));

                // Overwrites from and to in the request object with month-first strings (two-digit
                // month and day, four-digit year), so EwayFromDateRange receives formatted text
                // rather than the original values.
                param.data.from = param.data.from.ToString("MM/dd/yyyy");
                param.data.to = param.data.to.ToString("MM/dd/yyyy");
                EwayCreate u = new EwayCreate();
                ConnectingUser connectingUser = _appState.GetConnectingUser(Request);
                // The EwayCreate instance is passed in as an argument as well as being the
                // receiver.
                FunctionResponse User = await u.EwayFromDateRange(u, param, connectingUser);
                
                if (User.status == "ok")
                    return new OkObjectResult(JsonConvert.SerializeObject(User, _serializerSettings));
                else
                    return new BadRequestObjectResult(User.result);
            }

            catch (Exception er)
            {
                // Here the raw exception message is returned rather than a JSON-serialized string.
                return new BadRequestObjectResult(er.Message);
            }
        }

        [HttpPost]
        [Authorize]
        [Route("api/updateEway")]
        public async Task<IActionResult> UpdateEway([FromBody] dynamic param)
        {
            try
            {
                EwayCreate u = new EwayCreate();
                ConnectingUser connectingUser = _appState.GetConnectingUser(Request);
                // The request body is forwarded unchanged, so updateEway alone decides what shape
                // it must have.
                dynamic User = await u.updateEway(u, connectingUser, param);
                // Users refers to the same object as User and is read only for the status check
                // and the failure result.
                dynamic Users = User;
                if (Users.status == "ok")
                    return new OkObjectResult(JsonConvert.SerializeObject(User, _serializerSettings));
                else
                    return new BadRequestObjectResult(JsonConvert.SerializeObject(Users.result));
            }

            catch (Exception er)
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(er.Message));
            }
        }

        [HttpPost]
        [Authorize]
        [Route("api/updateTableRowData")]
        public async Task<IActionResult> UpdateTableRow([FromBody] dynamic param)
        {
            try
            {
                EwayCreate u = new EwayCreate();
                ConnectingUser connectingUser = _appState.GetConnectingUser(Request);
                // Follows the same flow as UpdateEway: the whole response on success, only its
                // result on failure.
                dynamic User = await u.updateTableRow(u, connectingUser, param);
                dynamic Users = User;
                if (Users.status == "ok")
                    return new OkObjectResult(JsonConvert.SerializeObject(User, _serializerSettings));
                else
                    return new BadRequestObjectResult(JsonConvert.SerializeObject(Users.result));
            }

            catch (Exception er)
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(er.Message));
            }
        }

        [HttpGet]
        [Authorize]
        [Route("api/getAllTransporterName")]
        public async Task<IActionResult> TransporterName()
        {
            try
            {
                EwayCreate u = new EwayCreate();
                ConnectingUser connectingUser = _appState.GetConnectingUser(Request);
                dynamic User = await u.getAllTransporterName(connectingUser);
                if (User.status == "ok")
                    return new OkObjectResult(JsonConvert.SerializeObject(User.result, _serializerSettings));
                else
                    return new BadRequestObjectResult(JsonConvert.SerializeObject(User.result));

            }
            catch (Exception er)
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(er.Message));
            }
        }

    }
}
