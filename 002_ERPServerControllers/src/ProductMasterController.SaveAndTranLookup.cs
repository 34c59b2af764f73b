/*
 * Exposes three authorized HTTP endpoints for product master data: one saves or updates a product
 * together with its rate, alternate unit, barcode and brand lists, one fetches a product by mcode
 * for transactions, and one returns a unique mcode. Each endpoint first resolves the caller's
 * ConnectingUser from the request through _appState and serializes its reply with Newtonsoft.Json.
 * Any exception becomes a 400 response carrying only the exception message. Saving runs validation
 * first, and only a passing result reaches SaveAll or UpdateAll, chosen by mode.
 */
using ERPServer.DataAccess;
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
        /// The body must hold "mode" and a "data" object with "product", "rglist",
        /// "alternateunits", "bcodeList" and "bmList". A missing key throws when it is read, and
        /// the catch below turns that into a 400.
        /// </summary>
        [HttpPost]
        [Authorize]
        [Route("api/saveProductMaster")]
        public IActionResult saveProductMaster([FromBody] object param)
        {

            try
            {

                ConnectingUser connectingUser = _appState.GetConnectingUser(Request);


                var jsonResult = param as JObject;

                JToken data = jsonResult.GetValue("data");
                // With NullValueHandling.Ignore, explicit JSON nulls are skipped during
                // deserialization, so those properties keep their default values instead of being
                // set to null.
                JsonSerializerSettings noNullsSettings = new JsonSerializerSettings();
                noNullsSettings.NullValueHandling = NullValueHandling.Ignore;
              
                string mode = jsonResult.GetValue("mode").ToString();

                Product product = JsonConvert.DeserializeObject<Product>(data.Value<dynamic>("product").ToString(), noNullsSettings);


                IList<ItemRate> rglist = JsonConvert.DeserializeObject<IList<ItemRate>>(data.Value<dynamic>("rglist").ToString(), noNullsSettings);


                IList<AlternateUnit> alternateUnitList = JsonConvert.DeserializeObject<IList<AlternateUnit>>(data.Value<dynamic>("alternateunits").ToString(), noNullsSettings);

                IList<Barcode> barcodeList = JsonConvert.DeserializeObject<IList<Barcode>>(data.Value<dynamic>("bcodeList").ToString(), noNullsSettings);

                IList<BrandModel> branList = JsonConvert.DeserializeObject<IList<BrandModel>>(data.Value<dynamic>("bmList").ToString(), noNullsSettings);



                // The single barcode, rate and alternate unit arguments are passed as null, so all
                // child data reaches the saver only through the four lists.
                ProductSaveAndUpdate productSaveAndUpdate = new ProductSaveAndUpdate(product, (Barcode)null, (ItemRate)null, (AlternateUnit)null, barcodeList, rglist, alternateUnitList, branList, mode);
                // The connection string must be set here, before both the validator and the save
                // or update calls use productSaveAndUpdate.
                productSaveAndUpdate.ConnString = connectingUser.userConnectionString;

                ProductMasterValidator productValidator = new ProductMasterValidator(productSaveAndUpdate);
                FunctionResponse fr1 = productValidator.ValidateProduct(product, mode,connectingUser);

                if (fr1.status == "ok")
                {


                    // The mode check ignores case, so "Add" and "ADD" both insert. Every other
                    // mode value goes to UpdateAll.
                    if (mode.ToLower() == "add")
                    {
                        fr1 = productSaveAndUpdate.SaveAll(connectingUser);
                    }
                    else
                    {
                        fr1 = productSaveAndUpdate.UpdateAll(connectingUser);
                    }

                    if (fr1.status == "ok")
                    {
                        // On success the whole FunctionResponse is returned, serialized with the
                        // controller's settings. A failed validation, save or update falls through
                        // to the next return, which sends only fr1.result with default settings.
                        var jsonString = JsonConvert.SerializeObject(fr1, _serializerSettings);
                        return (new OkObjectResult(jsonString));
                    }
                }
                return (new BadRequestObjectResult(JsonConvert.SerializeObject(fr1.result)));
            }
            catch (Exception ex)
            {
                return (new BadRequestObjectResult(JsonConvert.SerializeObject(ex.Message)));
            }

        }

        [HttpPost]
        [Authorize]
        [Route("api/getProductForTran")]
        public async Task<IActionResult> GetProductForTran([FromBody] object mcodeBody)
        {

            try
            {
                var jsonResult = mcodeBody as JObject;
                string mcode;
                // A null body, a non-object body, or a missing mcode key is answered with status
                // "error" inside a 200 OK, not a 400.
                if (jsonResult != null && jsonResult.ContainsKey("mcode") && jsonResult["mcode"] != null)
                {
                    mcode = jsonResult["mcode"].ToString();
                }
                else
                {
                    var pry = new FunctionResponse() { status = "error", result = "No mcode/mname entered" };
                    var jsonString = JsonConvert.SerializeObject(pry, _serializerSettings);
                    return (new OkObjectResult(jsonString));
                }

                ConnectingUser connectingUser = _appState.GetConnectingUser(Request);
                // The fetched product is serialized and returned directly, without a
                // FunctionResponse wrapper.
                Product product = await ProductDal.getProductForTran(mcode, connectingUser);

                return (new OkObjectResult(JsonConvert.SerializeObject(product, _serializerSettings)));
            }
            catch (Exception ex)
            {

                return (new BadRequestObjectResult(JsonConvert.SerializeObject(ex.Message)));

            }
        }

        [HttpGet]
        [Authorize]
        [Route("api/getUniqueMcode")]
        public async Task<IActionResult> getUniqueMCODE()
        {
            try
            {
                ConnectingUser connectingUser = _appState.GetConnectingUser(Request);
			
                // The value from _PDCon is wrapped in a FunctionResponse with status "ok" so the
                // client reads it from result.
                var retUniMcode = await _PDCon.getUniqueMcode(connectingUser);

                var mcode = retUniMcode;
                var pry = new FunctionResponse() { status = "ok", result = mcode };
                var jsonString = JsonConvert.SerializeObject(pry, _serializerSettings);
                return (new OkObjectResult(jsonString));

            }
            catch (Exception ex)
            {
                return (new BadRequestObjectResult(JsonConvert.SerializeObject(ex.Message)));
            }

        }


    }


}
