/*
 * Exposes four authorized endpoints that save, list, fetch and delete product-wise variant
 * records. Each action resolves the connecting user from the request through AppState and passes
 * it, with any request body, to ProductWiseDAL. It then reads the dynamic status field of the
 * returned object: "ok" gives a 200 response and anything else gives a 400. Each response body is
 * a string that JsonConvert has already serialized. Only the fetch and delete actions catch
 * exceptions.
 */
using System;
using ERPServer.Options;
using ERPServer.DataAccess;
using ImsPosLibraryCore.Models;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Authorization;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Newtonsoft.Json.Linq;

namespace ERPServer.Controllers
{
    public class ProductWiseVariantController : Controller
    {
        ProductWiseDAL _prodCon;
        private AppState _appState { get; }
        /// <summary>
        /// Indented formatting applies only where this instance is passed in; the failure bodies of
        /// save, fetch and delete are serialized with default settings.
        /// </summary>
        JsonSerializerSettings _serializerSettings = null;

        public ProductWiseVariantController(ProductWiseDAL prodCon, AppState appState)

        {
            _prodCon = prodCon;
            _appState = appState;
            _serializerSettings = new JsonSerializerSettings
            {
                Formatting = Newtonsoft.Json.Formatting.Indented,
            };
        }


        [Authorize]
        [HttpPost]
        [Route("api/saveProductWiseVariant")]
        public async System.Threading.Tasks.Task<IActionResult> saveProductWiseVariant([FromBody] FunctionRequest<PRODUCTWISE> param)
        {
            // The user taken from the current request goes with every data-layer call, so each DAL
            // method works in that user's context.
            var usr = _appState.GetConnectingUser(this.Request);

            dynamic obj = await _prodCon.saveProductWise(usr, param);
            // The returned object must expose status, or dynamic binding throws, and this action
            // does not catch it. On "ok" the whole object is serialized, so status travels with
            // the payload; otherwise only obj.result is sent.
            if (obj.status == "ok")
            {
                var result = JsonConvert.SerializeObject(obj, _serializerSettings); return new OkObjectResult(result);
            }
            else
            {
                var result = JsonConvert.SerializeObject(obj.result);
                return new BadRequestObjectResult(result);
            }
        }

        [Authorize]
        [HttpGet]
        [Route("api/getAllVariantProductWiseList")]
        public async System.Threading.Tasks.Task<IActionResult> getAllProductWise()
        {
            var usr = _appState.GetConnectingUser(this.Request);
            dynamic obj = await _prodCon.getAllProductWise(usr);

            if (obj.status == "ok")
            {
                // Unlike the other actions, only obj.result is serialized here, so on success the
                // caller gets the bare list without the status field.
                var result = JsonConvert.SerializeObject(obj.result, _serializerSettings);
                return new OkObjectResult(result);


            }
            else
            {
                var result = JsonConvert.SerializeObject(obj.result, _serializerSettings);
                return new BadRequestObjectResult(result);
            }
        }
        [Authorize]
        [HttpPost]
        [Route("api/getProductWiseMaster")]
        public async System.Threading.Tasks.Task<IActionResult> getProductWiseMaster([FromBody] FunctionRequest<PRODUCTWISE> param)
        {
            // The user lookup, the DAL call and dynamic binding all run inside this try, so any
            // exception becomes a 400 carrying only its message.
            try
            {
                var usr = _appState.GetConnectingUser(this.Request);
                dynamic obj = await _prodCon.getProductWiseMaster(usr, param);
                if (obj.status == "ok")
                {
                    var result = JsonConvert.SerializeObject(obj, _serializerSettings); return new OkObjectResult(result);
                }
                else
                {
                    var result = JsonConvert.SerializeObject(obj.result);
                    return new BadRequestObjectResult(result);
                }

            }
            catch (Exception ex)
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(ex.Message));
            }

        }
        [Authorize]
        [HttpPost]
        [Route("api/deleteProductWiseMaster")]
        public async System.Threading.Tasks.Task<IActionResult> deleteProducWise([FromBody] FunctionRequest<PRODUCTWISE> param)
        {
            try
            {
                var usr = _appState.GetConnectingUser(this.Request);
                // Takes the same FunctionRequest<PRODUCTWISE> body as save and fetch, and branches
                // on status the same way.
                dynamic obj = await _prodCon.deleteProductWiseMaster(usr, param);

                if (obj.status == "ok")
                {
                    var result = JsonConvert.SerializeObject(obj, _serializerSettings); return new OkObjectResult(result);
                }
                else
                {
                    var result = JsonConvert.SerializeObject(obj.result);
                    return new BadRequestObjectResult(result);
                }
            }
            catch (Exception ex)
            {
                // A thrown exception's message is serialized as a JSON string, so the caller gets
                // the same 400 shape as a failed status.
                return new BadRequestObjectResult(JsonConvert.SerializeObject(ex.Message));
            }
        }
    }
}
