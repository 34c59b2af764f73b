/*
 * HTTP endpoints for saving brands and models, issuing a new menu code, and listing rate groups
 * and alternate units for an item code. Save requests hand the resolved connecting user and raw
 * JSON body to the shared _PDCon object. Lookups build a fresh ProductSaveAndUpdate per request
 * and give it the caller's connection string. Every action answers the same way: on status "ok"
 * the whole result is serialized and returned as 200, otherwise only its inner result is
 * serialized and returned as 400.
 */
using ERPServer.DataAccess;
using ERPServer.Options;
using ImsPosLibraryCore.DataAccessLayer;
using ImsPosLibraryCore.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;

namespace ERPServer.Controllers
{
    public partial class ProductMasterController : Controller
    {
        [HttpPost]
        [Authorize]
        [Route("api/saveBrand")]
        public async Task<IActionResult> saveBrand([FromBody] object param)
        {
            // The caller is resolved from the request, so the save runs in that user's context
            // rather than a shared one.
            ConnectingUser connectingUser = _appState.GetConnectingUser(Request);
            var result = await _PDCon.saveBrand(connectingUser, param);
            // Only the exact string "ok" counts as success; any other status, including null,
            // takes the BadRequest branch.
            if (result.status == "ok")
            {
                string returnData = JsonConvert.SerializeObject(result, _serializerSettings);
                return Ok(returnData);
            }
            else
            {
                // On failure the status wrapper is dropped and only the inner payload reaches the
                // client, unlike the success branch.
                string returnData = JsonConvert.SerializeObject(result.result, _serializerSettings);
                return BadRequest(returnData);
            }

        }

        [HttpPost]
        [Authorize]
        [Route("api/saveModel")]
        public async Task<IActionResult> saveModel([FromBody] object param)
        {
            ConnectingUser connectingUser = _appState.GetConnectingUser(Request);
            // Follows the same success and failure handling as saveBrand, delegating to
            // _PDCon.saveModel.
            var result = await _PDCon.saveModel(connectingUser, param);
            if (result.status == "ok")
            {
                string returnData = JsonConvert.SerializeObject(result, _serializerSettings);
                return Ok(returnData);
            }
            else
            {
                string returnData = JsonConvert.SerializeObject(result.result, _serializerSettings);
                return BadRequest(returnData);
            }

        }



        [HttpGet]
        [Authorize]
        [Route("api/getNewMenucode/{MGROUP}/{PARENT}")]
        public async Task<IActionResult> GetNewMenucode(string MGROUP,string PARENT)
        {

            string returnData = string.Empty;
                ConnectingUser connectingUser = _appState.GetConnectingUser(Request);
                // A new instance per request, so no connection string is shared between callers.
                ProductSaveAndUpdate ps = new ProductSaveAndUpdate();
                // Assigned before the call so the lookup runs against the caller's own connection
                // string.
                ps.ConnString = connectingUser.userConnectionString;
                // MGROUP and PARENT are passed through exactly as taken from the route segments.
                var result = await ps.GetNewMenucode(MGROUP,PARENT);
                if (result.status == "ok")
                {
                    returnData = JsonConvert.SerializeObject(result, _serializerSettings);
                    return Ok(returnData);
                }
                else
                {
                    returnData = JsonConvert.SerializeObject(result.result, _serializerSettings);
                    return BadRequest(returnData);
                }
        }
        [HttpGet]
        [Authorize]
        [Route("api/GetRateGroupList/{mcode}")]
        public async Task<IActionResult> GetRateGroupList(string mcode)
        {
            ConnectingUser connectingUser = _appState.GetConnectingUser(Request);
            // Created and bound to the caller's connection string in the same order as in
            // GetNewMenucode.
            ProductSaveAndUpdate ps = new ProductSaveAndUpdate();
            ps.ConnString = connectingUser.userConnectionString;
            var result = await ps.GetRateGroupListByMCode(mcode);
            if (result.status == "ok")
            {
                string returnData = JsonConvert.SerializeObject(result, _serializerSettings);
                return Ok(returnData);
            }
            else
            {
                string returnData = JsonConvert.SerializeObject(result.result, _serializerSettings);
                return BadRequest(returnData);
            }
        }


        [HttpGet]
        [Authorize]
        [Route("api/GetAlternateUnitList/{mcode}")]
        public async Task<IActionResult> GetAlternateUnitList(string mcode)
        {
            ConnectingUser connectingUser = _appState.GetConnectingUser(Request);
            ProductSaveAndUpdate ps = new ProductSaveAndUpdate();
            ps.ConnString = connectingUser.userConnectionString;
            // Uses the same per-request setup and response handling as GetRateGroupList, but
            // queries alternate units.
            var result = await ps.GetAlternateUnitListByMCode(mcode);
            if (result.status == "ok")
            {
                string returnData = JsonConvert.SerializeObject(result, _serializerSettings);
                return Ok(returnData);
            }
            else
            {
                string returnData = JsonConvert.SerializeObject(result.result, _serializerSettings);
                return BadRequest(returnData);
            }
        }




    }


}
