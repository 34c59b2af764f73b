/*
 * Exposes three authorized HTTP endpoints for bank reconciliation: a paged bank list, a
 * reconciliation query and a save of reconciled items. Each resolves the calling user from the
 * request through the injected app state and passes it, with the request data, to the injected
 * data-access object. A returned status of exactly "ok" yields a 200 result, and any other status
 * yields a 400.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ImsPosLibraryCore.BusinessModels;
using ERPServer.DataAccess;
using Microsoft.AspNetCore.Authorization;
using ImsPosLibraryCore.Models;

namespace ERPServer.Controllers
{
    public class BankReconciliationController : Controller
    {
        BankReconciliationDAL _divCon;
        private ERPServer.Options.AppState _appState;
        /// <summary>
        /// Indented settings used only by getReconciliation, which serializes the whole response,
        /// status included, into a string before returning it.
        /// </summary>
        private JsonSerializerSettings _serializerSettings;

        public BankReconciliationController(ERPServer.DataAccess.BankReconciliationDAL divCon, ERPServer.Options.AppState appState)
        {
            _divCon = divCon;
            _appState = appState;
            _serializerSettings = new JsonSerializerSettings { Formatting = Formatting.Indented };
        }

        [Authorize]
        [HttpGet]
        [Route("api/getBankListPagedList")]
        public async Task<IActionResult> getMenuItemsPagedList([FromQuery] int currentPage, [FromQuery] int maxResultCount, [FromQuery] string sort, [FromQuery] string filters, object OrderBy = null)
        {
            var acceptedStocksBindingModel = _appState.GetConnectingUser(this.Request);
            FunctionResponse resp = new FunctionResponse { status = "error", result = "invalid mode" };
            if (OrderBy == null) OrderBy = "ASC";

            resp = await _divCon.getBankListPagedList(acceptedStocksBindingModel, currentPage, maxResultCount, sort, filters);
            var responseContent = JsonConvert.SerializeObject(resp);

            // Only the exact string "ok" counts as success; any other status, including a
            // differently cased one, goes to the 400 branch.
            if (resp.status == "ok")
            {
                // On success only the result payload is returned, without the status wrapper.
                return new OkObjectResult(resp.result);
            }
            else
            {
                // The result is serialized to a JSON string first, so the 400 body is a
                // JSON-encoded string rather than the raw object.
                return new BadRequestObjectResult(JsonConvert.SerializeObject(resp.result));
            }
        }



        [Authorize]
        [HttpPost]
        [Route("api/getBankReconciliation")]
        public async Task<IActionResult> getReconciliation([FromBody] BR queryObj)
        {
            // The try covers both the user lookup and the data call, so any exception from either
            // becomes a 400 carrying the exception message as a JSON string.
            try
            {
                var acceptedStocksBindingModel = _appState.GetConnectingUser(this.Request);

                var resp = await _divCon.GetReconciliation(acceptedStocksBindingModel, queryObj);
                if (resp.status == "ok")
                {
                    var jsonSerializeObject = JsonConvert.SerializeObject(resp, _serializerSettings);
                    return new OkObjectResult(jsonSerializeObject);
                }
                else
                {
                    return new BadRequestObjectResult(JsonConvert.SerializeObject(resp.result));
                }

            }
            catch (Exception ex)
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(ex.Message));
            }


        }

        [Authorize]
        [HttpPost]
        [Route("api/saveBankReconciliation")]
        public async Task<IActionResult> saveBankReconciliation([FromBody] Object param)
        {
            //  1.  get the connection property
            var acceptedStocksBindingModel = _appState.GetConnectingUser(this.Request);
            // Without a resolved user the request stops here, before the body is parsed or any
            // data call is made.
            if (acceptedStocksBindingModel == null)
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject("The ConnectionString property has not been initialized."));
            }
            string constr = acceptedStocksBindingModel.userConnectionString;

            dynamic jObj = param as JObject;
            
             
            var settings = new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore,
            };
            // The body must be an object whose "data" member holds a list of Reconsile items; null
            // members are skipped, so those properties keep their defaults. This runs before the
            // try block, so an exception here is not caught by the handler below.
            List<ERPServer.DataAccess.Reconsile> cheques = JsonConvert.DeserializeObject<List<ERPServer.DataAccess.Reconsile>>((param as JObject).GetValue("data").ToString(), settings);

            try
            {
                var resp = await _divCon.saveBankReconciliation(acceptedStocksBindingModel, cheques);
                if (resp.status == "ok")
                {
                    // The response carries only the status, so any result returned by the data
                    // call is dropped on both branches.
                    FunctionResponse functionResponse = new FunctionResponse { status = "ok"   };
                    return new OkObjectResult(functionResponse);
                }
                else
                {
                    FunctionResponse functionResponse = new FunctionResponse { status = "error"  };
                    return new BadRequestObjectResult(functionResponse);
                }

            }
            catch (Exception ex)
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(ex.Message));
            }

        }
    }
}
