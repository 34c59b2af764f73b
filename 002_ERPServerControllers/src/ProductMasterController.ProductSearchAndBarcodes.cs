/*
 * Serves authorized GET endpoints that look up products for the connecting user: a keyword search,
 * a product by mcode, its multi-brand mode, and its barcodes with per-barcode details. Each action
 * resolves the user from the request through _appState, points a ProductSaveAndUpdate at one of
 * that user's connection strings, awaits a data call and branches on status == "ok". Success
 * returns the serialized payload with status 200 and any other status returns 400, both using the
 * shared _serializerSettings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using ImsPosLibraryCore.Models;
using ImsPosLibraryCore.DataAccessLayer;
using Microsoft.AspNetCore.Authorization;
using Newtonsoft.Json;
using ERPServer.Options;
using ERPServer.DataAccess;

namespace ERPServer.Controllers
{
    public partial class ProductMasterController: Controller
    {
        [HttpGet]
        [Authorize]
        [Route("api/getSearchProducts/{key}")]
        public async Task<IActionResult> GetProductForSearch(string key)
        {
            var connectionUser = _appState.GetConnectingUser(Request);
            ProductSaveAndUpdate psu = new ProductSaveAndUpdate();
            psu.ConnString = connectionUser.userConnectionString;
            var dbVal = await _PDCon.getProductListForSearch(connectionUser, key);
            // Read through dynamic so that status and result are resolved at runtime on whatever
            // getProductListForSearch returns.
            dynamic result = dbVal;
            if (result.status == "ok")
            {
                // Only the inner result goes back on success, unlike the mcode endpoints below,
                // which return the whole response.
                var data = JsonConvert.SerializeObject(result.result, _serializerSettings);
                return new OkObjectResult(data);
            }
            // On failure the whole response object is serialized, so the client receives the
            // status alongside the payload.
            return new BadRequestObjectResult(JsonConvert.SerializeObject(result, _serializerSettings));
        }

        [HttpGet]
        [Authorize]
        [Route("api/getProductByMcode/{mcode}")]
        public async Task<IActionResult> GetProductByMcode(string mcode)
        {
            
            var connectionUser = _appState.GetConnectingUser(Request);
            ProductSaveAndUpdate psu = new ProductSaveAndUpdate();
            // This lookup runs against the master database connection, while the other endpoints
            // here use the user's connection string.
            psu.ConnString = connectionUser.MasterDBConnectionString;
            FunctionResponse result = await psu.GetProductByMCode(mcode, connectionUser);
            if (result.status == "ok")
            {
                var data = JsonConvert.SerializeObject(result, _serializerSettings);
                return new OkObjectResult(data);
            }
            // On failure only result.result is returned, so the body is whatever the data call
            // placed there.
            return new BadRequestObjectResult(JsonConvert.SerializeObject(result.result, _serializerSettings));
        }

        [HttpGet]
        [Authorize]
        [Route("api/GetMultiBrandModeByMCode/{mcode}")]
        public async Task<IActionResult> GetMultiBrandModeByMCode(string mcode)
        {
           
            var connectionUser = _appState.GetConnectingUser(Request);
            ProductSaveAndUpdate psu = new ProductSaveAndUpdate();
            psu.ConnString = connectionUser.userConnectionString;
            FunctionResponse result = await psu.GetMultiBrandModeByMCode(mcode);
            if (result.status == "ok")
            {
                var data = JsonConvert.SerializeObject(result, _serializerSettings);
                return new OkObjectResult(data);
            }
            return new BadRequestObjectResult(JsonConvert.SerializeObject(result.result, _serializerSettings));
        }

        [HttpGet]
        [Authorize]
        [Route("api/GetProductBarcodeByMCode/{mcode}")]
        public async Task<IActionResult> GetProductBarcodeByMCode(string mcode)
        {
            var connectionUser = _appState.GetConnectingUser(Request);
            ProductSaveAndUpdate psu = new ProductSaveAndUpdate();
            psu.ConnString = connectionUser.userConnectionString;
            FunctionResponse result = await psu.GetProductBarcodeByMCode(mcode);
            if (result.status == "ok")
            {
                var lstBarcode = result.result as IEnumerable<Barcode>;

                // Each barcode object gets its details attached in place before result is
                // serialized, so the response carries them.
                foreach (var barcode in lstBarcode) {
                    // Issues one details query per barcode, keyed by the route mcode and that
                    // barcode's BCODE, and materializes it with ToList.
                    barcode.BCodeDetails = psu.GetBarcodeDetails(mcode,barcode.BCODE).ToList();
                }

                var data = JsonConvert.SerializeObject(result, _serializerSettings);
                return new OkObjectResult(data);
            }
            return new BadRequestObjectResult(JsonConvert.SerializeObject(result.result, _serializerSettings));
        }
    }
}
