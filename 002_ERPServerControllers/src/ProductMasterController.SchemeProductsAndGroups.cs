/*
 * Serves two authorized product-master endpoints. One asks _PDCon for the products under a parent
 * code for scheme use. The other validates a posted product and then adds it as a group or updates
 * it. Both return results as JSON strings and report failure as 400 responses.
 */
#nullable disable
using ERPServer.DataAccess;
using ERPServer.Models;
using ERPServer.Options;
using ImsPosLibraryCore.BusinessModels;
using ImsPosLibraryCore.Core;
using ImsPosLibraryCore.DataAccessLayer;
using ImsPosLibraryCore.DataValidationLayer;
using ImsPosLibraryCore.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Data;
using System.Threading.Tasks;

namespace ERPServer.Controllers
{
    public partial class ProductMasterController : Controller
    {
        [HttpGet]
        [Authorize]
        [Route("api/getParentWiseProductforScheme/{mcode}")]
        public async Task<IActionResult> GetParentWiseProductforScheme(string mcode)
        {
            var user = _appState.GetConnectingUser(Request);
            var result = await _PDCon.getParentWiseProductforScheme(user, mcode);
            // A status of "ok" gives a 200 response with the serialized result; any other status
            // gives a 400 response with the same payload.
            if (result.status == "ok")
            {
                var jsonResult = JsonConvert.SerializeObject(result.result, _serializerSettings);
                return new OkObjectResult(jsonResult);
            }
            return new BadRequestObjectResult(JsonConvert.SerializeObject(result.result, _serializerSettings));
        }

        [Authorize]
        [HttpPost]
        [Route("api/saveProductMasterGroup")]
        public IActionResult saveProductMasterGroup([FromBody] dynamic param)
        {
            try
            {
                var user = _appState.GetConnectingUser(Request);

                // The body must carry "mode", "groupType" and "data.product"; a missing key throws
                // and is caught below as a 400 response.
                JObject jParams = param as JObject;
                var data = jParams.GetValue("data");
                JsonSerializerSettings settings = new JsonSerializerSettings();
                // Null values in the product JSON are skipped, so those Product properties keep
                // their defaults.
                settings.NullValueHandling = NullValueHandling.Ignore;

                string mode = jParams.GetValue("mode").ToString();
                Product product = JsonConvert.DeserializeObject<Product>(data.Value<object>("product").ToString(), settings);
                string groupType = jParams.GetValue("groupType").ToString();


                // Only the product is supplied; the other eight constructor arguments are null.
                ProductSaveAndUpdate productSaveAndUpdate = new ProductSaveAndUpdate(product, null, null, null, null, null, null, null, null);
                productSaveAndUpdate.ConnString = user.userConnectionString;
                ProductMasterValidator productMasterValidator = new ProductMasterValidator(productSaveAndUpdate);
                // Validation runs before any write, and a failed result skips saving entirely.
                FunctionResponse response = productMasterValidator.ValidateProduct(product, mode, user);

                if (response.status == "ok")
                {

                    // The mode match ignores case, and any mode other than "add" goes to
                    // UpdateAll, which does not receive groupType.
                    if (mode.ToLower() == "add")
                    {
                        response = productSaveAndUpdate.SaveAllGroup(user, groupType);
                    }
                    else
                    {
                        response = productSaveAndUpdate.UpdateAll(user);
                    }

                    if (response.status == "ok")
                    {
                        var jsonResult = JsonConvert.SerializeObject(response, _serializerSettings);
                        return new OkObjectResult(jsonResult);
                    }
                }
                // This failure payload holds only response.result and is serialized without
                // _serializerSettings.
                return new BadRequestObjectResult(JsonConvert.SerializeObject(response.result));
            }
            catch (Exception ex)
            {
                // Only the exception message goes back to the caller.
                return new BadRequestObjectResult(JsonConvert.SerializeObject(ex.Message));
            }

        }


    }
}
