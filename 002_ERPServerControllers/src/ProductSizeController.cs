/*
 * Exposes authorized HTTP endpoints for reading, saving and deleting product size groups and their
 * sizes. Each action resolves the calling user from the request through AppState, passes that user
 * with the request data to ProductSizeDAL, and inspects the returned object dynamically. A status
 * of "ok" yields a 200 response carrying the whole response object serialized to a JSON string.
 * Any other status yields a 400 carrying only its inner result member.
 */
using ERPServer.DataAccess;
using ERPServer.Models.Dto;
using ERPServer.Options;
using ImsPosLibraryCore.Core;
using ImsPosLibraryCore.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Cors;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Microsoft.IdentityModel.Tokens;
using Newtonsoft.Json;
using System;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Threading.Tasks;
using System.Web;

namespace ERPServer.Controllers
{
    public class ProductSizeController : ControllerBase
    {
        ProductSizeDAL _productSizeDAL;
        JsonSerializerSettings _serializerSettings;
        private IInitialDal _initalDal;
        private AppState _appState { get; }
        public string AppPath { get; private set; }
        public ProductSizeController(ProductSizeDAL productSizeDAL, AppState appState, IInitialDal initialDal)
        {
            _appState = appState;
            _productSizeDAL = productSizeDAL;
            _initalDal = initialDal;
            // Indented formatting is applied to every success body, but to failure bodies only in
            // the two GET actions that read groups; the other failure paths serialize with
            // default, compact settings.
            _serializerSettings = new JsonSerializerSettings
            {
                Formatting = Formatting.Indented
            };
        }

        [HttpGet]
        [Authorize]
        [Route("api/getConnection")]
        public   string getConnection()
        {
            // Returns the master database connection string from IInitialDal unchanged, without
            // resolving a connecting user.
            return  _initalDal.getMasterDbConnectionString();
        }


        [HttpGet]
        [Authorize]
        [Route("api/getAllProductSizeGroup")]
        public async Task<IActionResult> getAllProductSizeGroup()
        {
            // The connecting user is derived from this request on every call, so the DAL query
            // runs in that user's context rather than a shared one.
            ConnectingUser user = _appState.GetConnectingUser(Request);
            var functionResponse = await _productSizeDAL.getAllProductSizeGroup(user);
            // Through dynamic, status and result are looked up at runtime, so a response object
            // lacking either member throws a binder exception here instead of failing to compile.
            dynamic result  = functionResponse;
            if (result.status == "ok")
                return Ok(Newtonsoft.Json.JsonConvert.SerializeObject(result, _serializerSettings));
            else
                return BadRequest(Newtonsoft.Json.JsonConvert.SerializeObject(result.result, _serializerSettings));
               
        }

        [HttpGet]
        [Authorize]
        [Route("api/getProductSizeGroupById")]
        public async Task<IActionResult> getProductSizeGroupById([FromBody] string groupID)
        {
            ConnectingUser user = _appState.GetConnectingUser(Request);
            // The group id is read from the request body even though this is a GET action.
            var functionResponse = await _productSizeDAL.getProductSizeGroupById(user, groupID);
            dynamic result = functionResponse;
            if (result.status == "ok")
                return Ok(Newtonsoft.Json.JsonConvert.SerializeObject(result, _serializerSettings));
            else
                return BadRequest(Newtonsoft.Json.JsonConvert.SerializeObject(result.result, _serializerSettings));

        }

        [HttpPost]
        [Authorize]
        [Route("api/saveNewProductSizeGroup")]
        public async Task<IActionResult> saveNewProductSizeGroup([FromBody] ProductSizeDto param)
        {
            ConnectingUser user = _appState.GetConnectingUser(Request);
            var functionResponse = await _productSizeDAL.saveProductSizeGroup(user, param);
            dynamic result = functionResponse;
            if (result.status == "ok")
                return Ok(Newtonsoft.Json.JsonConvert.SerializeObject(result, _serializerSettings));
            else
                return BadRequest(Newtonsoft.Json.JsonConvert.SerializeObject(result.result));

        }


        [HttpPut]
        [Authorize]
        [Route("api/updateProductSizeGroup")]
        public async Task<IActionResult> UpdateProductSizeGroup([FromBody] ProductSizeDto param)
        {
            ConnectingUser user = _appState.GetConnectingUser(Request);
            // Updating calls the same saveProductSizeGroup used for creation, so both routes share
            // identical behaviour and the DAL alone decides how the ProductSizeDto is persisted.
            var functionResponse = await _productSizeDAL.saveProductSizeGroup(user, param);
            dynamic result = functionResponse;
            if (result.status == "ok")
                return Ok(Newtonsoft.Json.JsonConvert.SerializeObject(result, _serializerSettings));
            else
                return BadRequest(Newtonsoft.Json.JsonConvert.SerializeObject(result.result));

        }

        

    

        [HttpDelete]
        [Authorize]
        [Route("api/deleteProductSizeGroup")]
        public async Task<IActionResult> DeleteProductSizeGroup([FromBody] string groupId)
        {
            ConnectingUser user = _appState.GetConnectingUser(Request);

            // The group id comes from the JSON body as a plain string rather than from the route
            // or query.
            var functionResponse = await _productSizeDAL.deleteProductSizeGroup(user, groupId);
            dynamic result = functionResponse;
            if (result.status == "ok")
                return Ok(Newtonsoft.Json.JsonConvert.SerializeObject(result, _serializerSettings));
            else
                return BadRequest(Newtonsoft.Json.JsonConvert.SerializeObject(result.result));

        }

        [HttpDelete]
        [Authorize]
        [Route("api/deleteProductSize")]
        public async Task<IActionResult> deleteProductSize([FromBody] DeleteSizeDto param)
        {
            ConnectingUser user = _appState.GetConnectingUser(Request);

            
            
            // GroupId and SizeCode are unpacked from the body; if the body binds to null, reading
            // param.GroupId throws before the DAL is reached.
            var functionResponse = await _productSizeDAL.deleteProductSize(user, param.GroupId, param.SizeCode);
            dynamic result =  functionResponse;
            if (result.status == "ok")
                return Ok(Newtonsoft.Json.JsonConvert.SerializeObject(result, _serializerSettings));
            else
                return BadRequest(Newtonsoft.Json.JsonConvert.SerializeObject(result.result));


        }


       

        

    }
    
}
