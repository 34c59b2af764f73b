/*
 * ASP.NET Core controller exposing authorized endpoints to list, read and save sales terminals and
 * client terminals, and to list sales counters. Every action resolves the calling user from the
 * request through _appState and passes it, with any body or options, to the matching _divCon
 * method. It then reads the dynamic result's status string: "ok" gives a 200 response and anything
 * else gives a 400. Actions differ in whether they send the whole result or only result.result,
 * and whether the JSON is indented.
 */
using System;
using System.Threading.Tasks;
using ERPServer.DataAccess;
using ERPServer.Models;
using ERPServer.Options;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;

namespace ERPServer.Controllers
{
    public class SalesTerminalController : Controller
    {
        /// <summary>
        /// Data-access dependency that every action delegates to.
        /// </summary>
        private SalesTerminalDal _divCon;

        /// <summary>
        /// Created once in the constructor and shared by all actions; it only turns on indented
        /// output.
        /// </summary>
        private Newtonsoft.Json.JsonSerializerSettings _serializerSettings;

        private AppState _appState { get; }

        public SalesTerminalController(SalesTerminalDal divCon, AppState appState)
        {
            _divCon = divCon;
            _appState = appState;
            _serializerSettings = new Newtonsoft.Json.JsonSerializerSettings() { Formatting = Formatting.Indented };
        }

        [HttpGet]
        [Authorize]
        [Route("api/getSalesTerminalList")]
        public async Task<IActionResult> getSalesTerminalList()
        {
            // The user resolved from the request is passed as the first argument to every data
            // call.
            var connectingUser = _appState.GetConnectingUser(Request);

            dynamic result = await _divCon.getSalesTerminalList(connectingUser);

            // With dynamic binding, a result without a status member throws at runtime; this
            // action has no try/catch, so such an exception leaves the action.
            if (result.status == "ok")
            {
                // Only the inner result payload is sent, not the status wrapper.
                var resultToSend = Newtonsoft.Json.JsonConvert.SerializeObject(result.result, _serializerSettings);
                return new OkObjectResult(resultToSend);

            }
            else
            {
                // The error body is also just result.result, indented.
                return new BadRequestObjectResult(Newtonsoft.Json.JsonConvert.SerializeObject(result.result, _serializerSettings));
            }

        }

        [Authorize]
        [HttpPost]
        [Route("api/saveSalesTerminal")]
        public async Task<IActionResult> saveSalesTerminal([FromBody] dynamic param)
        {
            var connectingUser = _appState.GetConnectingUser(Request);


            // The raw JSON body, bound as dynamic, is passed to the data layer unchanged.
            dynamic result = await _divCon.saveSalesTerminal(connectingUser, param);

            if (result.status == "ok")
            {
                // Unlike the list actions, the whole result, status included, is serialized for
                // the client.
                var resultToSend = Newtonsoft.Json.JsonConvert.SerializeObject(result, _serializerSettings);
                return new OkObjectResult(resultToSend);

            }
            else
            {
                // This error body is serialized without _serializerSettings, so it is not
                // indented.
                return new BadRequestObjectResult(Newtonsoft.Json.JsonConvert.SerializeObject(result.result));
            }

        }

        [Authorize]
        [HttpPost]
        [Route("api/getSalesTerminal")]
        public async Task<IActionResult> getSalesTerminal([FromBody] dynamic queryObj)
        {
            // The try covers both the user lookup and the data call; any exception becomes a 400
            // whose body is only the message text as JSON.
            try
            {
                var connectingUser = _appState.GetConnectingUser(Request);


                dynamic result = await _divCon.getSalesTerminal(connectingUser, queryObj);

                if (result.status == "ok")
                {
                    var resultToSend = Newtonsoft.Json.JsonConvert.SerializeObject(result, _serializerSettings);
                    return new OkObjectResult(resultToSend);

                }
                else
                {
                    return new BadRequestObjectResult(Newtonsoft.Json.JsonConvert.SerializeObject(result.result));
                }
            }
            catch (Exception e)
            {
                return new BadRequestObjectResult(Newtonsoft.Json.JsonConvert.SerializeObject(e.Message));
            }

        }


        [Authorize]
        [HttpPost]
        [Route("api/saveClientTerminal")]
        public async Task<IActionResult> saveClientTerminal([FromBody] dynamic param)
        {
            var connectingUser = _appState.GetConnectingUser(Request);


            dynamic result = await _divCon.saveClientTerminal(connectingUser, param);

            if (result.status == "ok")
            {
                var resultToSend = Newtonsoft.Json.JsonConvert.SerializeObject(result, _serializerSettings);
                return new OkObjectResult(resultToSend);

            }
            else
            {
                // The result object itself is returned here, so MVC's output formatter serializes
                // it instead of a pre-built JSON string.
                return new BadRequestObjectResult(result);
            }

        }

        [Authorize]
        [HttpPost]
        [Route("api/getClientTerminal")]
        public async Task<IActionResult> getClientTerminal([FromBody] dynamic queryObj)
        {
            try
            {
                var connectingUser = _appState.GetConnectingUser(Request);

                dynamic result = await _divCon.getClientTerminal(connectingUser, queryObj);

                if (result.status == "ok")
                {
                    var resultToSend = Newtonsoft.Json.JsonConvert.SerializeObject(result, _serializerSettings);
                    return new OkObjectResult(resultToSend);

                }
                else
                {
                    return new BadRequestObjectResult(result);
                }
            }
            catch (Exception e)
            {
                // The exception is wrapped in a FunctionResponse with status "error", giving the
                // client the same status/result shape the data layer returns.
                return new BadRequestObjectResult(new ImsPosLibraryCore.Models.FunctionResponse { status = "error", result = e.Message });
            }

        }

        [HttpGet]

        [Authorize]
        [Route("api/getSalesCounterList")]
        public async Task<IActionResult> getSalesCounterList(PagedQueryRequestDto options)
        {
            var connectingUser = _appState.GetConnectingUser(Request);

            dynamic result = await _divCon.getSalesCounterList(connectingUser, options);

            if (result.status == "ok")
            {
                // As in getSalesTerminalList, only the payload is sent on success.
                var resultToSend = Newtonsoft.Json.JsonConvert.SerializeObject(result.result, _serializerSettings);
                return new OkObjectResult(resultToSend);


            }
            else
            {
                // Failure sends result.result, indented, with a 400 status.
                return new BadRequestObjectResult(Newtonsoft.Json.JsonConvert.SerializeObject(result.result, _serializerSettings));

            }

        }



    }
}
