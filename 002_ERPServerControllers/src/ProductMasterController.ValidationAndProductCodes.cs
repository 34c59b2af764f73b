/*
 * Serves authorized HTTP endpoints for product master work: group hierarchy lookup, product
 * validation, duplicate barcode checks, new product code generation and loading a product by code.
 * Every action first resolves the caller with _appState.GetConnectingUser(Request). It then either
 * delegates to _PDCon or builds Product and ProductSaveAndUpdate objects bound to the caller's
 * connection string. An ok outcome is serialized into a string and returned with Ok, and any other
 * outcome is returned with BadRequest.
 */
using ERPServer.DataAccess;
using ERPServer.Models;
using ERPServer.Options;
using ImsPosLibraryCore.BusinessModels;
using ImsPosLibraryCore.DataAccessLayer;
using ImsPosLibraryCore.DataValidationLayer;
using ImsPosLibraryCore.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ERPServer.Controllers
{
    public partial class ProductMasterController : Controller
    {

        /// <summary>
        /// Only status "ok" yields 200. Any other status returns result as the 400 body, serialized
        /// without the shared _serializerSettings.
        /// </summary>
        [HttpGet]
        [Authorize]
        [Route("api/getGroupHierarchy")]

        public async Task<IActionResult> getGroupHierarchy(string GROUPID)
        {
            ConnectingUser connectingUser = _appState.GetConnectingUser(Request);
            FunctionResponse fucReturnStatus = await _PDCon.getGroupHierarchy(connectingUser, GROUPID);
            if (fucReturnStatus.status == "ok")
            {
                string returnResult = JsonConvert.SerializeObject(fucReturnStatus.result, _serializerSettings);
                return Ok(returnResult);
            }

            else
            {
                return BadRequest(JsonConvert.SerializeObject(fucReturnStatus.result));
            }
        }

        /// <summary>
        /// Expects a body shaped like {"mode": ..., "data": {"product": {...}}}, and mode is handed
        /// to the validator unchanged.
        /// </summary>
        [Authorize]
        [HttpPost]
        [Route("api/validateProduct")]
        public IActionResult validateProduct(
            [FromBody] dynamic param
            )
        {
           

            try
            {
                ConnectingUser connectingUser = _appState.GetConnectingUser(Request);


                // If the body is not a JObject, or lacks "data", "mode" or "product", a null
                // dereference throws and the catch turns it into a 400 carrying the exception
                // message.
                JObject param1 = param as JObject;
                JToken param2 = param1.GetValue("data");
                 // Explicit JSON nulls are skipped during deserialization, so they leave the
                 // Product's default values in place instead of overwriting them with null.
                 var serializerSettings = new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore };

                var mode = param1.GetValue("mode").ToString();
                Product Model = JsonConvert.DeserializeObject<Product>(param2.Value<dynamic>("product").ToString(), serializerSettings);
                // The validator receives a wrapper around the same Model instance, and the
                // caller's connection string is set on it before validation runs.
                ProductSaveAndUpdate _pro = new ProductSaveAndUpdate(Model);
                _pro.ConnString = connectingUser.userConnectionString;

                var validate = new ProductMasterValidator(_pro);
                var data = validate.ValidateProduct(Model, mode, connectingUser);

                if (data.status == "ok")
                {
                    // On success the whole response, status included, is serialized, while the
                    // failure path sends only result.
                    string result = JsonConvert.SerializeObject(data, _serializerSettings);
                    return Ok(result);
                }
                else
                {
                    return BadRequest(JsonConvert.SerializeObject(data.result));
                }


            }
            catch (Exception ex)
            {
                return BadRequest(JsonConvert.SerializeObject(ex.Message));
            }

           
        }

        /// <summary>
        /// Both barcode and mcode are route segments, so a request must supply both in the URL to
        /// match this action.
        /// </summary>
        [HttpGet]
        [Authorize]
        [Route("api/checkDuplicateBarcode/{barcode}/{mcode}")]
        public async Task<IActionResult> checkDuplicateBarcode(string barcode, string mcode)
        {
            ConnectingUser connectingUser = _appState.GetConnectingUser(Request);
            var res = await _PDCon.checkDuplicateBarcode(connectingUser, barcode, mcode);
            if (res.status == "ok")
            {

                string result = JsonConvert.SerializeObject(res, _serializerSettings);
                return Ok(result);

            }
            else
            {
                return BadRequest(JsonConvert.SerializeObject(res.result, _serializerSettings));
            }

        }

        /// <summary>
        /// Computes a product code without saving anything: a throwaway Product of TYPE "A" with
        /// the given group and parent is wrapped, and GetMenuCode is run on the wrapper.
        /// </summary>
        [Authorize]
        [HttpGet]
        [Route("api/GetNewProductCode")]
        public async Task<IActionResult> GetNewItemCode(
        string MGROUP,
        string PARENT
        )
        {

            try
            {
                ConnectingUser connectingUser = _appState.GetConnectingUser(Request);

                Product _product = new Product();
                _product.MGROUP = MGROUP;
                _product.TYPE = "A";
                _product.PARENT_MCODE = PARENT;

                ProductSaveAndUpdate _pro = new ProductSaveAndUpdate(_product);
                _pro.ConnString = connectingUser.userConnectionString;
                // The response then reads MENUCODE from _product, the same instance passed to the
                // wrapper, so the code must have been written there.
                _pro.GetMenuCode(connectingUser);
                var final = new FunctionResponse() { status = "ok", result = _product.MENUCODE };
                string result = JsonConvert.SerializeObject(final, _serializerSettings);
                return Ok(result);

            }
            catch (Exception ex)
            {
                return BadRequest(JsonConvert.SerializeObject(ex.Message));
            }



        }


        /// <summary>
        /// Loads a product from a body like {"mcode": ...} through the Product(mcode, true)
        /// constructor and attaches the caller's system settings before returning it.
        /// </summary>
        [Authorize]
        [HttpPost]
        [Route("api/getProdutfromMcode")]
        public async Task<IActionResult> GetProdutfromMcode(
       [FromBody] Object mcodeBody
       )
        {
            // Resolved outside the try, so an exception here is not converted into a 400 by the
            // catch below.
            ConnectingUser connectingUser = _appState.GetConnectingUser(Request);

            try
            {
                JObject param1 = mcodeBody as JObject;
                var mcode = param1.GetValue("mcode").ToString();
                var item = new Product(mcode, true)
                {

                    settings = connectingUser.systemsettings
                };
                var final = new FunctionResponse() { status = "ok", result = item };
                string result = JsonConvert.SerializeObject(final, _serializerSettings);
                return Ok(result);

            }
            catch (Exception ex)
            {
                return BadRequest(JsonConvert.SerializeObject(ex.Message));
            }



        }

    }
}
