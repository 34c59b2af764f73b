/*
 * ASP.NET Core controller for voucher and bill tracking endpoints, all requiring authorization.
 * Each action resolves the calling user from the request through AppState, passes that user and
 * the request data to VoucherTrackingDAL, and checks the returned status. A status of "ok" gives a
 * 200 response and anything else gives a 400 carrying the serialized result. Only the two due-list
 * actions catch exceptions and turn them into 400 responses.
 */
using System;
using System.Threading.Tasks;
using ERPServer.DataAccess;
using ERPServer.Options;
using ImsPosLibraryCore.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;

namespace ERPServer.Controllers {
	
	public class VoucherTrackingController : Controller {
	    /// <summary>
	    /// Data-access object injected through the constructor; every action delegates its work to
	    /// it.
	    /// </summary>
	    private VoucherTrackingDAL vtCon;
        /// <summary>
        /// Indented formatting, used only for successful response bodies; error bodies are
        /// serialized with default settings.
        /// </summary>
        private JsonSerializerSettings _serializerSettings;
		private AppState _appState { get; }
		
		public VoucherTrackingController( VoucherTrackingDAL _vtCon, AppState appState ) {
			this.vtCon = _vtCon;
			this._appState = appState;
			_serializerSettings = new JsonSerializerSettings {
                Formatting = Formatting.Indented
            };
		}

        [Authorize]
        [HttpPost]
        [Route("api/DueVoucherList")]
        public async Task<IActionResult> CustomerVoucherList( [FromBody] dynamic queryObj, [FromQuery( Name = "from" )] string from ) {
            try {
                ConnectingUser cUser = _appState.GetConnectingUser( this.Request );
                var res = await vtCon.getCustomerVoucherList( cUser, queryObj, from);

                if (res.status == "ok") {
                    // The whole FunctionResponse, status included, is serialized into a string
                    // here, so the client receives pre-serialized JSON text rather than an object
                    // for MVC to format.
                    var result = JsonConvert.SerializeObject(res, _serializerSettings);
                    return new OkObjectResult(result);
                } else
                    return new BadRequestObjectResult(JsonConvert.SerializeObject(res.result));
            } catch (Exception ex) {
                // Any exception from user lookup or the data layer is reduced to its message,
                // serialized as a JSON string and returned as 400.
                return new BadRequestObjectResult(JsonConvert.SerializeObject(ex.Message));
            }
        }

        [Authorize]
        [HttpPost]
        [Route("api/DueVoucherList_Supplier")]
        public async Task<IActionResult> SupplierVoucherList( [FromBody] dynamic queryObj, [FromQuery( Name = "from" )] string from ) {
            try {
                ConnectingUser cUser = _appState.GetConnectingUser( this.Request );
                // Calls the same data-layer method with the same arguments as the customer
                // due-list action, so both routes return the same kind of result.
                var res = await vtCon.getCustomerVoucherList( cUser, queryObj, from );

                if ( res.status == "ok" ) {
                    var result = JsonConvert.SerializeObject( res, _serializerSettings );
                    return new OkObjectResult( result );
                } else
                    return new BadRequestObjectResult( JsonConvert.SerializeObject( res.result ) );
            } catch ( Exception ex ) {
                return new BadRequestObjectResult( JsonConvert.SerializeObject( ex.Message ) );
            }
        }

        [HttpPost]
        [Authorize]
		[Route("api/saveVocuherTrackList")]
		public async Task<IActionResult> saveWarehouse([FromBody] dynamic param) {
			// No try/catch here, so exceptions from user lookup or the data layer leave the action
			// unhandled.
			ConnectingUser cUser = _appState.GetConnectingUser(this.Request);
			FunctionResponse res = await vtCon.SaveWarehouse(cUser, param);

			if (res.status == "ok")
			{
				var result = JsonConvert.SerializeObject(res, _serializerSettings);
				return new OkObjectResult(result);
			}
			else
				return new BadRequestObjectResult(JsonConvert.SerializeObject(res.result));

		}

        [Authorize]
        [HttpPost]
        [Route("api/saveBillTrack")]
        public async Task<IActionResult> saveBillTrack([FromBody] dynamic param) {

            ConnectingUser cUser = _appState.GetConnectingUser(this.Request);
            var res = await vtCon.saveBillTrack(cUser, param);

            if (res.status == "ok") {
                var result = JsonConvert.SerializeObject(res, _serializerSettings);
                return new OkObjectResult(result);
            } else
                return new BadRequestObjectResult(JsonConvert.SerializeObject(res.result));

        }

        [Authorize]
        [HttpGet]
        [Route("api/VoucherListTranWise/{voucherType}")]
        public async Task<IActionResult> voucherListTranWise(string voucherType,[FromQuery] int currentPage, [FromQuery] int maxResultCount, [FromQuery] string sort, [FromQuery] string filters) {
            ConnectingUser cUser = _appState.GetConnectingUser(this.Request);
            var res = await vtCon.voucherListTransactionWise(cUser, voucherType, currentPage, maxResultCount, sort, filters);
            if (res.status == "ok")
            {
                // Returns res.result itself and lets MVC serialize it, unlike the other actions,
                // which send a pre-serialized string.
                return new OkObjectResult(res.result);
            }
            else
                return new BadRequestObjectResult(JsonConvert.SerializeObject(res.result));

        }

        [HttpPost]
        [Authorize]
        [Route("api/saveBillTracking")]
        public async Task<IActionResult> saveBillTrackAmendment([FromBody] dynamic saveData)
        {
            ConnectingUser cUser = _appState.GetConnectingUser(this.Request);
            // Uses the same data-layer save as the saveBillTrack route, but on failure it
            // serializes the whole response, status included, instead of only res.result.
            FunctionResponse res = await vtCon.saveBillTrack(cUser, saveData);

            if (res.status == "ok")
            {
                var result = JsonConvert.SerializeObject(res, _serializerSettings);
                return new OkObjectResult(result);
            }
            else
                return new BadRequestObjectResult(JsonConvert.SerializeObject(res));
        }
    }
}
