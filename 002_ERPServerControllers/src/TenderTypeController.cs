/*
 * Exposes four authorized tender-type endpoints that read from or save to the TenderTypeDAL data
 * layer. Each action resolves the calling user from the request through AppState and passes it
 * with the request input to the matching DAL method. The returned response's status decides the
 * outcome: "ok" yields 200 and any other value yields 400. Either way the payload is first
 * serialized with Newtonsoft.Json into a string.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Cors;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Authorization;
using Newtonsoft.Json;
using Microsoft.Extensions.Caching.Memory;

using ImsPosLibraryCore.Models;
using ImsPosLibraryCore.BusinessModels;
using ERPServer.DataAccess;
using ERPServer.Options;
using Microsoft.Extensions.Options;
using Microsoft.Extensions.Configuration;
using ERPServer.Models;
using ERPServer.Models.Dto;

namespace ERPServer.Controllers
{
    public class TenderTypeController : Controller
    {
        private AppState _appState { get; }
        private TenderTypeDAL _TenderTypeCon;
        /// <summary>
        /// Indented formatting applies only where these settings are passed; the failure branches
        /// of the two POST actions omit them, so those error bodies are compact.
        /// </summary>
        private JsonSerializerSettings _serializerSettings;

        /// <summary>
        /// Both dependencies arrive through constructor injection; the serializer settings are
        /// rebuilt for each controller instance.
        /// </summary>
        public TenderTypeController(TenderTypeDAL TenderType, AppState appState)
        {
            _TenderTypeCon = TenderType;
            _appState = appState;
            _serializerSettings = new JsonSerializerSettings
            {
                Formatting = Formatting.Indented
            };
        }

        [HttpGet]
        [Route("api/getAllTenderTypeList")]
        [Authorize]
        public async Task<IActionResult> getAllTenderTypeList()
        {
            ConnectingUser connectingUser = _appState.GetConnectingUser(this.Request);

            var result = await _TenderTypeCon.getAllTenderTypeList(connectingUser);

            // The status is compared exactly with "ok", so any other value, null included, takes
            // the 400 branch with result.result as the body.
            if(result.status == "ok"){
				
                var _Data = JsonConvert.SerializeObject(result.result, _serializerSettings);

                return new OkObjectResult(_Data);
            }
            else{
                return new BadRequestObjectResult(JsonConvert.SerializeObject(result.result, _serializerSettings));
            }
        }


        [HttpGet]
        [Route("api/getAllTenderTypePagedList")]
        [Authorize]
        public async Task<IActionResult> getAllTenderTypePagedList(
            [FromQuery] int currentPage, 
            [FromQuery] int maxResultCount,
            [FromQuery] string sort, 
            [FromQuery] string filters
        )
        {
            ConnectingUser connectingUser = _appState.GetConnectingUser(this.Request);

            var result = await _TenderTypeCon.getTenderTypePagedList(connectingUser, currentPage, maxResultCount, sort, filters);

            if(result.status == "ok"){
				
                var _Data = JsonConvert.SerializeObject(result.result, _serializerSettings);

                return new OkObjectResult(_Data);
            }
            else{
                return new BadRequestObjectResult(JsonConvert.SerializeObject(result.result, _serializerSettings));
            }
        }

        [HttpPost]
        [Route("api/getTenderTypeList")]
        [Authorize]
        public async Task<IActionResult> getTenderTypeList([FromBody] Object queryObj)
        {
            try
            {
                ConnectingUser connectingUser = _appState.GetConnectingUser(this.Request);

                // The request body is bound as an untyped object and forwarded as-is.
                var result = await _TenderTypeCon.getTenderTypeList(connectingUser, queryObj);

                if(result.status == "ok"){
                    
                    // Unlike the GET actions, the whole response, status included, is serialized
                    // on success.
                    var _Data = JsonConvert.SerializeObject(result, _serializerSettings);

                    return new OkObjectResult(_Data);
                }
                else{
                    return new BadRequestObjectResult(JsonConvert.SerializeObject(result.result));
                }
            }
            catch (Exception e)
            {
                // This is the only action that catches exceptions, returning the message as a JSON
                // string with 400; the others let exceptions propagate.
                return new BadRequestObjectResult(JsonConvert.SerializeObject(e.Message));
            }
        }

        
        [HttpPost]
        [Route("api/saveFirstTenderType")]
        [Authorize]
        public async Task<IActionResult> saveFirstTenderType([FromBody] RequestDto<TenderTypeDto> param)
        {
            ConnectingUser connectingUser = _appState.GetConnectingUser(this.Request);

            FunctionResponse returnResult;

            var result = await _TenderTypeCon.saveFirstTenderType(connectingUser, param);
            returnResult = result;

            // On success the whole FunctionResponse is returned; on failure only its result part
            // is returned.
            if(returnResult.status == "ok"){
				
                var _bookingData = JsonConvert.SerializeObject(returnResult, _serializerSettings);

                return new OkObjectResult(_bookingData);
                
            }
            else{
				return new BadRequestObjectResult(JsonConvert.SerializeObject(returnResult.result));
            }

        }

        
    }
}
