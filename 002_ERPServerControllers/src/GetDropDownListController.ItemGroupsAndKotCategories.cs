/*
 * Two authorized GET endpoints return dropdown data for the connecting user, item groups and KOT
 * categories. Each gets the user from the request, passes it to _DDCon, and maps its status to 200
 * or 400, serializing result.result with _serializerSettings.
 */
using System.Threading.Tasks;
using ERPServer.DataAccess;
using ERPServer.Models;
using ERPServer.Options;
using ImsPosLibraryCore.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;


namespace ERPServer.Controllers
{
	public partial class GetDropDownListController : Controller
	{

		[HttpGet]
		[Authorize]
		[Route("api/getAllItemGroupList")]
		public async Task<IActionResult> getAllItemGroupList()
		{
			//CurrentUser Data From Request
			var conUser = _appState.GetConnectingUser(Request);
			//PassData to DataAccess layer
			var result = await _DDCon.getItemGroupList(conUser);
			// The comparison is exact and case-sensitive, so "OK" or a null status falls to the
			// 400 branch.
			if ((result.status == "ok"))
			{
				return new OkObjectResult(JsonConvert.SerializeObject(result.result, _serializerSettings));
			}
			else
			{

				// The failure response still carries result.result as its body.
				return new BadRequestObjectResult(JsonConvert.SerializeObject(result.result, _serializerSettings));

			}
		}



		[HttpGet]
		[Authorize]
		[Route("api/getKotCategoryList")]
		public async Task<IActionResult> GetKotCategoryList()
		{
			//CurrentUser Data From Request
			var conUser = _appState.GetConnectingUser(Request);
			//PassData to DataAccess layer
			var result = await _DDCon.getKotCategoryList(conUser);
			// Uses the same status rule as the item-group endpoint.
			if ((result.status == "ok"))
			{
				return new OkObjectResult(JsonConvert.SerializeObject(result.result, _serializerSettings));
			}
			else
			{
				return new BadRequestObjectResult(JsonConvert.SerializeObject(result.result, _serializerSettings));
			}
		}
	}
}
