/*
 * Serves authorized HTTP endpoints for area master records through AreaMasterDal. Each action
 * resolves the calling user from the request via the injected app state, then passes that user,
 * plus any request body or paging options, to the matching DAL method. The DAL reply carries a
 * status and a result. A status of "ok" becomes a 200 response with indented JSON, and any other
 * status becomes a 400 response carrying only the serialized result.
 */
using System;
using System.Threading.Tasks;
using ERPServer.DataAccess;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;

namespace ERPServer.Controllers {
	public class AreaMasterController : Controller {
		private Options.AppState _appState { get; }
		private AreaMasterDal _areaMastercon;
		private JsonSerializerSettings _serializerSettings;
		public AreaMasterController(AreaMasterDal areaMasterCon, Options.AppState appState) {
			_areaMastercon = areaMasterCon;
			_appState = appState;
			// The indented settings apply only to success bodies; every 400 branch serializes with
			// default settings.
			_serializerSettings = new JsonSerializerSettings {
				Formatting = Formatting.Indented
			};
		}

		[HttpGet]
		[Authorize]
		[Route("api/getAreaMasterList")]
		public async Task<IActionResult> getAreaMasterList() {
			var _connectingUser = _appState.GetConnectingUser(Request);
			var result = await _areaMastercon.getAreaMasterList(_connectingUser);
			// The whole DAL reply, status field included, is serialized here, so clients receive
			// the wrapper rather than just the list.
			if (result.status == "ok") {
				var jsonDataStr = JsonConvert.SerializeObject(result, _serializerSettings);
				return new OkObjectResult(jsonDataStr);
			} else {
				return new BadRequestObjectResult(JsonConvert.SerializeObject(result.result));
			}
		}
		[HttpGet]
		[Authorize]
		[Route("api/getAreaMasterPagedList")]
		public async Task<IActionResult> getAreaMasterPagedList(ERPServer.Models.PagedQueryRequestDto options) {
			var _connectingUser = _appState.GetConnectingUser(Request);
			var result = await _areaMastercon.getAreaMasterPagedList(_connectingUser, options);
			if (result.status == "ok") {
				// Only the payload is serialized, unlike getAreaMasterList, which sends the full
				// wrapper.
				var jsonDataStr = JsonConvert.SerializeObject(result.result, _serializerSettings);
				return new OkObjectResult(jsonDataStr);
			} else {
				return new BadRequestObjectResult(JsonConvert.SerializeObject(result.result));
			}
		}
		[HttpGet]
		[Authorize]
		[Route("api/getAllAreaMasterList")]
		public async Task<IActionResult> getAllAreaMasterList() {
			var _connectingUser = _appState.GetConnectingUser(Request);
			// This makes the same DAL call as getAreaMasterList; the two actions differ only in
			// whether the wrapper or just its result is returned.
			var result = await _areaMastercon.getAreaMasterList(_connectingUser);
			if (result.status == "ok") {
				var jsonDataStr = JsonConvert.SerializeObject(result.result, _serializerSettings);
				return new OkObjectResult(jsonDataStr);
			} else {
				return new BadRequestObjectResult(JsonConvert.SerializeObject(result.result));
			}
		}

		[Authorize]
		[HttpPost]
		[Route("api/getAreaMaster")]
		public async Task<IActionResult> getAreaMaster([FromBody] ImsPosLibraryCore.Models.FunctionRequest<ERPServer.Models.Dto.AreaDto> queryObj) {
			// Exceptions from user lookup or the DAL are turned into a 400 response carrying only
			// the exception message. Actions without this try block let exceptions propagate.
			try {
				var _connectingUser = _appState.GetConnectingUser(Request);
				var result = await _areaMastercon.getAreaMaster(_connectingUser, queryObj);
				if (result.status == "ok") {
					var jsonDataStr = JsonConvert.SerializeObject(result, _serializerSettings);
					return new OkObjectResult(jsonDataStr);
				} else {
					return new BadRequestObjectResult(JsonConvert.SerializeObject(result.result));
				}
			} catch (Exception ex) {
				return new BadRequestObjectResult(JsonConvert.SerializeObject(ex.Message));
			}
		}

		/// <summary>
		/// With no verb attribute, this route matches any HTTP method. The body is still read as
		/// JSON.
		/// </summary>
		[Authorize]
		[Route("api/saveAreaMaster")]
		public async Task<IActionResult> saveAreaMaster([FromBody] ImsPosLibraryCore.Models.FunctionRequest<ERPServer.Models.Dto.AreaDto> param) {
			var _connectingUser = _appState.GetConnectingUser(Request);
			var result = await _areaMastercon.saveAreaMasterCenter(_connectingUser, param);
			if (result.status == "ok") {
				var jsonDataStr = JsonConvert.SerializeObject(result, _serializerSettings);
				return new OkObjectResult(jsonDataStr);
			} else {
				return new BadRequestObjectResult(JsonConvert.SerializeObject(result.result));
			}
		}

		[HttpPost]
		[Authorize]
		[Route("api/deleteAreaMaster")]
		public async Task<IActionResult> deleteAreaMaster([FromBody] ImsPosLibraryCore.Models.FunctionRequest<ERPServer.Models.Dto.AreaDto> queryObj) {
			// The same catch-to-400 handling as getAreaMaster applies here.
			try {
				var _connectingUser = _appState.GetConnectingUser(Request);
				var result = await _areaMastercon.deleteAreaMaster(_connectingUser, queryObj);
				if (result.status == "ok") {
					var jsonDataStr = JsonConvert.SerializeObject(result, _serializerSettings);
					return new OkObjectResult(jsonDataStr);
				} else {
					return new BadRequestObjectResult(JsonConvert.SerializeObject(result.result));
				}
			} catch (Exception ex) {
				return new BadRequestObjectResult(JsonConvert.SerializeObject(ex.Message));
			}
		}
	}
}
