/*
 * Exposes two authorized GET endpoints that return a supplier list and an account list. Each one
 * reads the calling user from the request and passes it to the shared _DDCon data-access object.
 * It then turns that object's dynamic reply into an HTTP result: status "ok" gives 200 with the
 * serialized result, and any other status gives 400 with the serialized result as the body.
 */
using ERPServer.DataAccess;
using ERPServer.Models;
using ERPServer.Options;
using ImsPosLibraryCore.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using System;
using System.Data.SqlClient;
using System.Net.Http;
using System.Security.Cryptography;
using System.Threading.Tasks;

namespace ERPServer.Controllers
{
    public partial class GetDropDownListController : Controller
    {
        [HttpGet]
        [Authorize]
        [Route("api/getSupplierList")]
        public async Task<IActionResult> GetSupplierList()
        {
            ConnectingUser connectingUser = _appState.GetConnectingUser(Request);
            dynamic response = await _DDCon.getSupplierList(connectingUser);

            // Because response is dynamic, this member access is bound at runtime; a reply without
            // status or result throws rather than reaching either branch.
            if (response.status == "ok") { return Ok(JsonConvert.SerializeObject(response.result, _serializerSettings)); }
            else { return BadRequest(JsonConvert.SerializeObject(response.result, _serializerSettings)); }

        }
        
        /// <summary>
        /// Follows the same flow as GetSupplierList, calling getAcList for the account data.
        /// </summary>
        [HttpGet]
        [Authorize]
        [Route("api/getAcList")]
        public async Task<IActionResult> GetAcList()
        {
            ConnectingUser connectingUser = _appState.GetConnectingUser(Request);
            dynamic response = await _DDCon.getAcList(connectingUser);

            if (response.status == "ok") { return Ok(JsonConvert.SerializeObject(response.result, _serializerSettings)); }
            else { return BadRequest(JsonConvert.SerializeObject(response.result)); }

        }
    }
}
