/*
 * Serves authorized GET endpoints that look up division-related data for the calling user. Each
 * action gets a ConnectingUser from _appState using the current Request and passes it with any
 * route or query values to the matching _divCon method. It then sends back a 200 or 400 result
 * depending on whether the response status is "ok". The actions differ in what part of the
 * response they return and whether they serialize it first.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using System;
using System.Data.SqlClient;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using ERPServer.Models;
using ImsPosLibraryCore.Models;
using ERPServer.DataAccess;
using ERPServer.Options;
using ImsPosLibraryCore.DataAccessLayer;
using ImsPosLibraryCore.BusinessModels;

namespace ERPServer.Controllers
{
    public partial class AccountController : Controller
    {
		/// <summary>
		/// On success the whole service response, status included, is serialized with
		/// _serializerSettings. On failure only its result part is serialized, using default
		/// settings.
		/// </summary>
		[Authorize]
		[HttpGet]
		[Route("api/getDetailsByUserDivision/{userdivision}")]
		public async Task<IActionResult> getDetailsByUserDivision(string userdivision)
		{
			ConnectingUser connectinguser = _appState.GetConnectingUser(Request);
			dynamic res = await _divCon.getDetailsByUserDivision(connectinguser, userdivision);
			// The dynamic status must equal "ok" exactly; any other value, including a different
			// letter case, gives a 400.
			if (res.status == "ok")
			{
				var result = JsonConvert.SerializeObject(res, _serializerSettings);
				return new OkObjectResult(result);
			}
			else
			{
				return new BadRequestObjectResult(JsonConvert.SerializeObject(res.result));
			}
		}
		[HttpGet]
		[Authorize]
		[Route("api/getBilledCustomerPagedList")]
		public async Task<IActionResult> GetBilledCustomerPagedList([FromQuery] int currentPage, [FromQuery] int maxResultCount, [FromQuery] string sort, [FromQuery] string filters, object OrderBy = null)
		{
			ConnectingUser connectinguser = _appState.GetConnectingUser(Request);
			var res = await _divCon.getBilledCustomerPagedList(connectinguser, currentPage, maxResultCount, sort, filters);
			var str = JsonConvert.SerializeObject(res);


			if (res.status == "ok")
			{

				// This action returns the result object itself for the framework to format, not a
				// pre-serialized string.
				return new OkObjectResult(res.result);
			}
			else
				return new BadRequestObjectResult(JsonConvert.SerializeObject(res.result));

		}



		[HttpGet]
		[Authorize]
		[Route("api/getPIpagedListForTransferOut/{prefix}")]
		public async Task<IActionResult> getPIpagedListForTransferOut(PagedQueryRequestDto options, string prefix)
		{
            // `throw;` rethrows any exception from the user lookup or the service unchanged,
            // keeping its original stack trace.
            try
            {
				ConnectingUser connectinguser = _appState.GetConnectingUser(Request);
				var res = await _divCon.getPIpagedListForTransferOut(connectinguser, options, prefix);


				if (res.status == "ok")
				{
					// Both branches serialize only res.result, with the shared settings.
					var result = JsonConvert.SerializeObject(res.result, _serializerSettings);
					return new OkObjectResult(result);
				}
				else
				{
					return new BadRequestObjectResult(JsonConvert.SerializeObject(res.result, _serializerSettings));
				}
			}
          catch(Exception)
            {
				throw;
            }
		}

		/// <summary>
		/// Follows the same success and failure shapes as getDetailsByUserDivision. Its only input
		/// is the caller's identity.
		/// </summary>
		[Authorize]
		[HttpGet]
		[Route("api/getStockistOrgList")]
		public async Task<IActionResult> getStockistOrgList()
		{
			ConnectingUser connectinguser = _appState.GetConnectingUser(Request);
			dynamic res = await _divCon.getStockistOrgList(connectinguser);
			if (res.status == "ok")
			{
				var result = JsonConvert.SerializeObject(res, _serializerSettings);
				return new OkObjectResult(result);
			}
			else
			{
				return new BadRequestObjectResult(JsonConvert.SerializeObject(res.result));
			}
		}
	}
}
