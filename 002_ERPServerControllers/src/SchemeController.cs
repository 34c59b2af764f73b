/*
 * Exposes scheme and combo-list operations as authorized HTTP endpoints, each a thin pass-through
 * to the injected SchemeDAL. Every action follows the same path: it resolves the calling user from
 * the request through AppState, calls one DAL method with that user and the request data, and
 * checks the returned status. A status of "ok" yields a 200 response and anything else yields a
 * 400 carrying the response's result value. The only state shared between actions is the DAL, the
 * AppState and one indented JSON serializer setting.
 */
using ImsPosLibraryCore.Models;
using ERPServer.DataAccess;
using Microsoft.AspNetCore.Cors;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Configuration.UserSecrets;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using ERPServer.Options;

namespace ERPServer.Controllers
{
    /// <summary>
    /// The controller has no class-level route, so each action's Route attribute is the full path,
    /// and every action carries its own Authorize attribute.
    /// </summary>
    public class SchemeController : Controller
    {
        /// <summary>
        /// Data access object supplied by dependency injection; every action delegates its real
        /// work to it.
        /// </summary>
        private SchemeDAL _SchemeCon;
        private JsonSerializerSettings _serializerSettings;
        /// <summary>
        /// Getter-only property, so it can be assigned only in the constructor.
        /// </summary>
        private AppState _appState { get; }

        public SchemeController(SchemeDAL SchemeCon, AppState appState)
        {
            _SchemeCon = SchemeCon;
            _appState = appState;
            // Indented formatting is used only when serializing successful responses here; most
            // error branches serialize with Newtonsoft's default compact output.
            _serializerSettings = new Newtonsoft.Json.JsonSerializerSettings
            {
                Formatting = Newtonsoft.Json.Formatting.Indented
            };

        }
      
        [HttpPost]
        [Authorize]
        [Route("api/schemeSave")]
        public async Task<IActionResult> saveScheme([FromBody] FunctionRequest<Scheme> param)
        {
            // The user is resolved from the current request before the DAL call so the DAL
            // receives the caller's identity alongside the payload.
            ConnectingUser connectingUser = _appState.GetConnectingUser(this.Request);
            var result = await _SchemeCon.saveScheme(connectingUser, param);
            if (result?.status == "ok")
            {
                // The whole response object, status included, is serialized, and the JSON text is
                // handed to OkObjectResult as a string rather than as an object.
                var json = Newtonsoft.Json.JsonConvert.SerializeObject(result, _serializerSettings);
                return new OkObjectResult(json);
            }
            else
            {
                //return the error message to the front end.
                return new BadRequestObjectResult(Newtonsoft.Json.JsonConvert.SerializeObject(result.result));
            }
        }
        [Authorize]
        [HttpGet]
        [Route("api/getMasterSchemeList")]
        public async Task<IActionResult> GetAllSchemeList()
        {
            ConnectingUser connectingUser = _appState.GetConnectingUser(this.Request);
            // This DAL call is synchronous, so the method never awaits.
            var res = _SchemeCon.getAllSchemeList(connectingUser);
            if (res?.status == "ok")
            {
                // Unlike saveScheme, only the payload in res.result is serialized here, not the
                // status wrapper.
                var json2 = Newtonsoft.Json.JsonConvert.SerializeObject(res.result, _serializerSettings);
                return new OkObjectResult(json2);
            }
            else
            {
                //return the error message to the front end.
                return new BadRequestObjectResult(Newtonsoft.Json.JsonConvert.SerializeObject(res.result));
            }
        }


        [Authorize]
        [HttpPost]
        [Route("api/getSchemeByID")]
        public async Task<IActionResult> getSchemeByID([FromBody] FunctionRequest<SchemeID> queryObj)
        {
            // Any exception from resolving the user or from the DAL becomes a 400 whose body is
            // the exception message serialized as a JSON string, instead of propagating out of the
            // action.
            try{

                ConnectingUser connectingUser = _appState.GetConnectingUser(this.Request);
                var res = await _SchemeCon.getSchemeByID(connectingUser, queryObj);
                if (res?.status == "ok")
                {
                    // The full response, status and result, is returned on success.
                    var json2 = Newtonsoft.Json.JsonConvert.SerializeObject(res, _serializerSettings);
                    return new OkObjectResult(json2);
                }
                else
                {
                    //return the error message to the front end.
                    return new BadRequestObjectResult(Newtonsoft.Json.JsonConvert.SerializeObject(res.result));
                }
            }
            catch(Exception error){
                return new BadRequestObjectResult(Newtonsoft.Json.JsonConvert.SerializeObject(error.Message));
            }
        }


        [HttpPost]
        [Authorize]
        [Route("api/deleteScheme")]
        public async Task<IActionResult> deleteScheme([FromBody] FunctionRequest<Scheme> param)
        {
            try{
                ConnectingUser connectingUser = _appState.GetConnectingUser(this.Request);
                // Takes the same FunctionRequest<Scheme> shape as saveScheme and returns the full
                // response object on success.
                var result = await _SchemeCon.deleteScheme(connectingUser, param);
                if (result?.status == "ok")
                {
                    var json = Newtonsoft.Json.JsonConvert.SerializeObject(result, _serializerSettings);
                    return new OkObjectResult(json);
                }
                else
                {
                    //return the error message to the front end.
                    return new BadRequestObjectResult(Newtonsoft.Json.JsonConvert.SerializeObject(result.result));
                }
            }
            catch(Exception error){
                return new BadRequestObjectResult(Newtonsoft.Json.JsonConvert.SerializeObject(error.Message));
            }
        }

        //api requests for product selection
        [Route("api/getMenuitemPagedListForScheme/{seperateTag}")]
        [Authorize]
        [HttpGet]
        public async Task<IActionResult> getMenuitemPagedListForScheme(
        [FromQuery] int currentPage,
        [FromQuery] int maxResultCount,
        [FromQuery] string sort,
        [FromQuery] string filters,
        string? seperateTag)
        {
            ConnectingUser connectingUser = _appState.GetConnectingUser(this.Request);
            // This placeholder error response is always replaced by the DAL result on the next
            // statement.
            FunctionResponse res = new FunctionResponse() { status = "error", result = "invalid mode" };
            string result;
            // The query values are passed through unchanged, so the DAL alone decides paging and
            // sorting; a request without currentPage or maxResultCount binds those ints as 0, for
            // example "?sort=name" gives currentPage 0 and maxResultCount 0.
            res = await _SchemeCon.getMenuitemPagedListForScheme(connectingUser, 
                    seperateTag, 
                    currentPage, 
                    maxResultCount, 
                    sort,
                    filters,
                    null);
			result = Newtonsoft.Json.JsonConvert.SerializeObject(res);
			if (res.status == "ok")
			{
				// res.result is returned as an object, so the MVC output formatter serializes it
				// and _serializerSettings' indentation does not apply.
				return new OkObjectResult(res.result);
			}
			else
			{
				//return the error message to the front end.
				return new BadRequestObjectResult(Newtonsoft.Json.JsonConvert.SerializeObject(res.result));
			}
        }


        // ComboList Api's                          
        [HttpPost]
        [Authorize]
        [Route("api/saveComboList")]
        public async Task<IActionResult> ComboList([FromBody] IEnumerable<Scheme> param)
        {  
            // The whole body is bound as a collection of Scheme objects and passed to the DAL in
            // one call.
            ConnectingUser connectingUser = _appState.GetConnectingUser(this.Request);
            var result = await _SchemeCon.SavecomboList(connectingUser, param);
            if(result?.status == "ok")
            {
                var json = Newtonsoft.Json.JsonConvert.SerializeObject(result,_serializerSettings);
                return new OkObjectResult(json);
            }
              else
            {
                //return the error message to the front end.
                return new BadRequestObjectResult(Newtonsoft.Json.JsonConvert.SerializeObject(result.result));
            }
        }
        [Authorize]
        [HttpPost]
        [Route("api/GETSelectedComboList")]
        public IActionResult ComboList([FromBody] object queryObj)
        {
            try
            { 
                ConnectingUser connectingUser = _appState.GetConnectingUser(this.Request);
                // The body is bound as a plain object and handed to the DAL untouched, so only the
                // DAL defines which fields the request must contain.
                var result = _SchemeCon.getComboList(connectingUser,queryObj);
                if (result?.status == "ok")
                {
                    var json = Newtonsoft.Json.JsonConvert.SerializeObject(result, _serializerSettings);
                    return new OkObjectResult(json);
                }
                else
                {
                    //return the error message to the front end.
                    return new BadRequestObjectResult(Newtonsoft.Json.JsonConvert.SerializeObject(result.result));
                }
            }
            catch(Exception e){
                return new BadRequestObjectResult(Newtonsoft.Json.JsonConvert.SerializeObject(e.Message));
            }
        }

        [Authorize]
        [HttpPost]
        [Route("api/GetAllSchemeList")]
        public IActionResult GetScheme([FromBody] object queryObj)
        {
            try
            { 
                ConnectingUser connectingUser = _appState.GetConnectingUser(this.Request);
                // Same pattern as the combo-list query: the untyped body goes straight to the DAL,
                // and any exception becomes a 400 with its message.
                var result = _SchemeCon.GetSchemeList(connectingUser, queryObj);
                if (result?.status == "ok")
                {
                    var json = Newtonsoft.Json.JsonConvert.SerializeObject(result, _serializerSettings);
                    return new OkObjectResult(json);
                }
                else
                {
                    //return the error message to the front end.
                    return new BadRequestObjectResult(Newtonsoft.Json.JsonConvert.SerializeObject(result.result));
                }
            }
            catch(Exception e){
                return new BadRequestObjectResult(Newtonsoft.Json.JsonConvert.SerializeObject(e.Message));
            }
        }

        [Authorize]
        [HttpGet]
        [Route("api/GetAllScheme")]
        public async Task<IActionResult> getAllScheme()
        {
            ConnectingUser connectingUser = _appState.GetConnectingUser(this.Request);
            // Synchronous DAL call; on success only result.result is serialized, not the status.
            var result =  _SchemeCon.GetAllScheme(connectingUser);
             
                if (result?.status == "ok")
                {
                    var json = Newtonsoft.Json.JsonConvert.SerializeObject(result.result, _serializerSettings);
                    return new OkObjectResult(json);
                }
                else
                {
                    //return the error message to the front end.
                    return new BadRequestObjectResult(Newtonsoft.Json.JsonConvert.SerializeObject(result.result));
                }
        }

        [HttpPost]
        [Authorize]
        [Route("api/GETcombolist")]
        public async Task<IActionResult> getReceipeItemList()
        {
            ConnectingUser connectingUser = _appState.GetConnectingUser(this.Request);

            // Mapped as POST but reads no body; the connecting user is the only input passed to
            // the DAL.
            var result = _SchemeCon.GETcombolist(connectingUser);
            if (result?.status == "ok")
            {
                var json = Newtonsoft.Json.JsonConvert.SerializeObject(result.result, _serializerSettings);
                return new OkObjectResult(json);
            }
            else
            {
                // Unlike most actions here, the error payload is also serialized with the indented
                // settings.
                return new BadRequestObjectResult(Newtonsoft.Json.JsonConvert.SerializeObject(result.result, _serializerSettings));
            }
        }

        [HttpPost]
        [Authorize]
        [Route("api/getItemfromComboId")]

        public IActionResult getItem([FromBody]  object queryObj)
        {
            ConnectingUser connectingUser = _appState.GetConnectingUser(this.Request);

            // The untyped body is forwarded as is; success returns only the payload, and failure
            // returns the serialized result value with indentation.
            var result = _SchemeCon.getItemFromComboId(connectingUser, queryObj);
            if (result?.status == "ok")
            {
                var json = Newtonsoft.Json.JsonConvert.SerializeObject(result.result, _serializerSettings);
                return new OkObjectResult(json);
            }
            else
            {
                return new BadRequestObjectResult(Newtonsoft.Json.JsonConvert.SerializeObject(result.result, _serializerSettings));
            }
        }

    }
}
