/*
 * Exposes two authorized HTTP endpoints for batch IDs. A GET lists batch records for an item code
 * and warehouse, optionally narrowed by a BATCH query value. A POST saves a batch ID transfer.
 * Both resolve the calling user from the request through the shared app state and pass it, with
 * the inputs, to the injected data-access object. Its status decides the response: "ok" gives 200
 * with the whole result as indented JSON, and anything else gives 400 with only the result payload
 * serialized.
 */
using ERPServer.DataAccess;
using ERPServer.Models;
using ERPServer.Options;
using ImsPosLibraryCore;
using ImsPosLibraryCore.BusinessModels;
using ImsPosLibraryCore.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;

namespace ERPServer.Controllers
{
    public class BatchidContoller : Controller
    {
        private Options.AppState _appState { get; }

        private BatchidDal _batchidDal;
        private JsonSerializerSettings _serializerSettings;
        public BatchidContoller(BatchidDal cDal, AppState appState)
        {
            _batchidDal = cDal;
            _appState = appState;
            // Indented formatting applies only to success bodies; error bodies are serialized with
            // default settings.
            _serializerSettings = new JsonSerializerSettings { Formatting = Formatting.Indented };

        }
        [Route("api/getbatchidpagedlist/{MCODE}/{warehouse}")]
        [Authorize]
        [HttpGet]
        public async Task<IActionResult> getbatchidpagedlist(String MCODE, [FromQuery]String BATCH, string warehouse)
        {
            try
            {
                ConnectingUser user = _appState.GetConnectingUser(this.Request);
                // The call returns dynamic, so the status check and the result member read below
                // are bound at runtime; a missing member throws, and the catch turns that into an
                // error response.
                dynamic result = await _batchidDal.getbatchidpagedlist(user, MCODE, BATCH, warehouse);
                if (result.status == "ok")
                {
                    string strResultObject = JsonConvert.SerializeObject(result, _serializerSettings);
                    return new OkObjectResult(strResultObject);
                }
                else
                {
                    return new BadRequestObjectResult(JsonConvert.SerializeObject(result.result));
                }
            }
            catch (Exception ex)
            {
                // Exceptions here yield 200 carrying an error FunctionResponse rather than a 400.
                return new OkObjectResult(new FunctionResponse { status = "error", result = "Error on controller on getting batch list. Error Details:" + ex.Message });
            }
        }
        [HttpPost]
        [Authorize]
        [Route("api/saveBatchIDTransfer")]
        public async Task<IActionResult> saveBatchIDTransfer([FromBody] FunctionRequest<BATCHIDTRANSFER> param)
        {
            // Unlike the GET endpoint, nothing here catches exceptions, so failures from the user
            // lookup or save propagate to the framework.
            ConnectingUser user = _appState.GetConnectingUser(this.Request);
            FunctionResponse result = await _batchidDal.saveBatchIDTransfer(user, param);

            if (result.status == "ok")
            {
                string strResultObject = JsonConvert.SerializeObject(result, _serializerSettings);
                return new OkObjectResult(strResultObject);
            }
            else
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(result.result));
            }
        }

    }
}
