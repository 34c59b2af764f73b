/*
 * Exposes authorized HTTP endpoints for product masters: deleting a product or group by code,
 * reading and updating barcode mappings, and browsing main groups, subgroups, product info and
 * transaction checks. Every action first resolves the calling user's settings from the request,
 * then passes them to a data-access call, so the caller's identity decides which database is used.
 * Each result carries a status string; "ok" yields a 200 response and anything else a 400 response
 * carrying result.result. Response bodies are strings already serialized with Newtonsoft.Json, not
 * objects for the framework to format.
 */
using System;
using System.Collections.Generic;
using System.Security.Claims;
using System.Threading.Tasks;
using ERPServer.DataAccess;

using ERPServer.Models;

using ERPServer.Options;
using ImsPosLibraryCore.BusinessModels;
using ImsPosLibraryCore.Core;
using ImsPosLibraryCore.DataAccessLayer;

using ImsPosLibraryCore.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Cors;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.IdentityModel.Tokens;
using Newtonsoft.Json;
namespace ERPServer.Controllers
{
    public partial class ProductMasterController : Controller
    {

        /// <summary>
        /// Both MCODE and isGroup come from the URL path; isGroup is passed on unchanged so the
        /// data layer can choose between deleting a group and deleting an item.
        /// </summary>
        [HttpGet]
        [Authorize]
        [Route("api/DeleteProductMasterFromMCode/{MCODE}/{isGroup}")]
        public async Task<IActionResult> DeleteProductMaster( string MCODE,bool isGroup)
        {

            var AppSettings = _appState.GetConnectingUser(this.Request);
            var result = await _PDCon.delMenuitemFromMCode(AppSettings, MCODE,isGroup);

            // On success the whole result object, including its status, is serialized; on failure
            // only its result payload is sent.
            if (result.status == "ok")
            {
                string res = JsonConvert.SerializeObject(result, _serializerSettings);
                return new OkObjectResult(res);
            }
            else
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(result.result, _serializerSettings));
            }
        }


        /// <summary>
        /// Unlike the other actions, this one does not use _PDCon: it builds its own
        /// ProductSaveAndUpdate with all nine constructor arguments null.
        /// </summary>
        [HttpGet]
        [Authorize]
        [Route("api/GetBarcodeMappingList/{mcode}")]
        public async Task<IActionResult> GetBarcodeMappingList(string mcode)
        {

            var AppSettings = _appState.GetConnectingUser(this.Request);

            ProductSaveAndUpdate product = new ProductSaveAndUpdate(null, null, null, null, null, null, null, null, null);
            // The helper has no connection string of its own, so it must be given the caller's
            // before the query runs.
            product.ConnString = AppSettings.userConnectionString;
            var result = await product.GetBarcodeMappingList( mcode);

            if (result.status == "ok")
            {
                string res = JsonConvert.SerializeObject(result, _serializerSettings);
                return new OkObjectResult(res);
            }
            else
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(result.result, _serializerSettings));
            }
        }

        /// <summary>
        /// The body is a list of barcode mappings for one batch update.
        /// </summary>
        [HttpPost]
        [Authorize]
        [Route("api/UpdateBarcodeMapping")]
        public async Task<IActionResult> UpdateBarcodeMapping([FromBody] List<BARCODEMAPPING> param)
        {

            var AppSettings = _appState.GetConnectingUser(this.Request);

            // Copying into a new list means a null body throws from the List constructor before
            // the data layer is called.
            List<BARCODEMAPPING> stockupdatelist = new List<BARCODEMAPPING>(param);
            var result = await _PDCon.UpdateBarcodeMapping(AppSettings, stockupdatelist);

            if (result.status == "ok")
            {
                string res = JsonConvert.SerializeObject(result, _serializerSettings);
                return new OkObjectResult(res);
            }
            else
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(result.result, _serializerSettings));
            }
        }


        #region MyProductMaster


        /// <summary>
        /// Unlike the delete and barcode actions, the group and transaction-check actions return
        /// only result.result on success, so clients get the bare payload without the status
        /// wrapper.
        /// </summary>
        [HttpGet]
        [Authorize]
        [Route("api/getMainGroupList")]
        public async Task<IActionResult> getMainGroupList()
        {
            var AppSettings = _appState.GetConnectingUser(this.Request);

            var result = await _PDCon.getMainGroupList(AppSettings);
           
            if (result.status == "ok")
            {
                string res = JsonConvert.SerializeObject(result.result, _serializerSettings);
                return new OkObjectResult(res);
            }
            else
            {               
                // The error body here is serialized with default Newtonsoft settings, not
                // _serializerSettings, so its formatting may differ from the success body.
                return new BadRequestObjectResult(JsonConvert.SerializeObject(result.result));
            }
        }


        [HttpGet]
        [Authorize]
        [Route("api/getSubGroupList")]
        public async Task<IActionResult> getSubGroupList(string SELECTEDGROUPID)
        {
            var AppSettings = _appState.GetConnectingUser(this.Request);

            var result = await _PDCon.getSubGroupList(AppSettings, SELECTEDGROUPID);
            
            if (result.status == "ok")
            {
                string res = JsonConvert.SerializeObject(result.result, _serializerSettings);
                return new OkObjectResult(res);
            }
            else
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(result.result));
            }
        }

        [HttpGet]
        [Authorize]
        [Route("api/getProductInfo")]
        public async Task<IActionResult> getProductInfo(string GROUPID)
        {
            var AppSettings = _appState.GetConnectingUser(this.Request);

            // GROUPID also comes from the query string; unlike the two list actions, the full
            // result with its status is returned on success.
            var result = await _PDCon.getProductInfo(AppSettings, GROUPID);
            
            if (result.status == "ok")
            {
                string res = JsonConvert.SerializeObject(result, _serializerSettings);
                return new OkObjectResult(res);
            }
            else
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(result.result));
            }
        }

        [HttpGet]
        [Authorize]
        [Route("api/checkProductTransaction")]
        public async Task<IActionResult> checkProductTransaction(string GROUPID)
        {
            var AppSettings = _appState.GetConnectingUser(this.Request);

            // The check's outcome is read from result.result; status only tells whether the query
            // itself succeeded.
            var result = await _PDCon.checkProductTransaction(AppSettings, GROUPID);

            if (result.status == "ok")
            {
                string res = JsonConvert.SerializeObject(result.result, _serializerSettings);
                return new OkObjectResult(res);
            }
            else
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(result.result));
            }
        }


        #endregion
    }
}
