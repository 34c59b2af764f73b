/*
 * Exposes product colour groups, product colours and related item lookups (by MCode, IMEI number,
 * colour and batch code) as authorised HTTP endpoints under fixed "api/..." routes. Each action
 * first resolves the calling user from the request through AppState, passes it with the request
 * values to a matching ProductColorDAL method, and branches on the returned status string. A
 * status of "ok" becomes a 200 response and anything else a 400. Some actions pre-serialise their
 * response into indented JSON text, while others hand the object to MVC to serialise.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using ERPServer.DataAccess;
using ERPServer.Models;
using ERPServer.Models.Dto;
using Newtonsoft.Json;
using ImsPosLibraryCore.Models;
using Microsoft.AspNetCore.Authorization;
using ERPServer.Options;


namespace ERPServer.Controllers
{
    public class ProductColorController : ControllerBase
    {
        private ProductColorDAL _productColorDAL;
        /// <summary>
        /// Used only by the actions that serialise their responses themselves, so those bodies come
        /// out indented.
        /// </summary>
        private JsonSerializerSettings _serializerSettings;

        private AppState _appState { get; }

        /// <summary>
        /// Both dependencies are supplied by dependency injection; the serializer settings are
        /// built once per controller instance.
        /// </summary>
        public ProductColorController(ProductColorDAL productColorDAL, AppState appState)
        {
            _appState = appState;
            _productColorDAL = productColorDAL;
            _serializerSettings = new JsonSerializerSettings()
            {
                Formatting = Formatting.Indented
            };
        }
        [HttpGet]
        [Authorize]
        [Route("api/getAllProductColorGroup")]
        public async Task<IActionResult> getAllProductColorGroup()
        {
            // The resolved user is the first argument to each DAL call in this controller.
            ConnectingUser connectingUser = _appState.GetConnectingUser(Request);
            FunctionResponse result = await _productColorDAL.getAllProductColorGroup(connectingUser);
            // Exact, case-sensitive string comparison: any other status, including null, takes the
            // BadRequest path.
            if (result.status == "ok")
            {
                // Ok is given a ready-made JSON string here, so the response body is this
                // pre-rendered text rather than an object for MVC to serialise.
                string serialized = JsonConvert.SerializeObject(result, _serializerSettings);
                return Ok(serialized);
            }

            // On failure only the inner result payload is sent back, not the status field.
            return BadRequest(JsonConvert.SerializeObject(result.result, _serializerSettings));
        }

        [HttpGet]
        [Authorize]
        [Route("api/getProductColorGroupById")]
        public async Task<IActionResult> getProductColorGroupById(string groupID)
        {
            ConnectingUser connectingUser = _appState.GetConnectingUser(Request);
            FunctionResponse result = await _productColorDAL.getProductColorGroupById(connectingUser, groupID);
            if (result.status == "ok")
            {
                // Unlike getAllProductColorGroup, the whole FunctionResponse object goes to Ok and
                // is serialised by MVC's configured formatter.
                return Ok(result);
            }

            return BadRequest(result.result);
        }
        [HttpGet]
        [Authorize]
        [Route("api/getProductColorByMCode/{MCode}")]
        public async Task<IActionResult> getProductColorByMCode(string MCode)
        {
            ConnectingUser connectingUser = _appState.GetConnectingUser(Request);
            FunctionResponse result = await _productColorDAL.getProductColorByMCode(connectingUser, MCode);
            if (result.status == "ok")
            {
                return Ok(result);
            }

            return BadRequest(result.result);
        }

        [HttpGet]
        [Authorize]
        [Route("api/getProductIMEINOByMCodeAndColor/{MCode}/{Color}/{BatchCode}")]
        public async Task<IActionResult> getProductIMEINOByMCode(string MCode, string Color, string BatchCode)
        {
            ConnectingUser connectingUser = _appState.GetConnectingUser(Request);
            // The route values are passed positionally in route order: MCode, Color, then
            // BatchCode.
            FunctionResponse result = await _productColorDAL.getProductIMEINOONEByMCode(connectingUser, MCode, Color, BatchCode);
            if (result.status == "ok")
            {
                return Ok(result);
            }

            return BadRequest(result.result);
        }

        [HttpGet]
        [Authorize]
        [Route("api/getProductBCodeDetail/{MCode}/{IMEINO1}")]
        public async Task<IActionResult> getProductBcodeDetailMCode(string MCode, string IMEINO1)
        {
            ConnectingUser connectingUser = _appState.GetConnectingUser(Request);
            FunctionResponse result = await _productColorDAL.getProductBarCodebyMCode(connectingUser, MCode, IMEINO1);
            if (result.status == "ok")
            {
                return Ok(result);
            }

            return BadRequest(result.result);
        }

        [HttpGet]
        [Authorize]
        [Route("api/getProductBCodeDetailForSalsReturn/{MCode}/{IMEINO1}")]
        public async Task<IActionResult> getProductBCodeDetailForSalsReturn(string MCode, string IMEINO1)
        {
            ConnectingUser connectingUser = _appState.GetConnectingUser(Request);
            // Same request shape as getProductBcodeDetailMCode, but it is answered by a separate
            // DAL method for the sales-return case.
            FunctionResponse result = await _productColorDAL.getProductBCodeDetailForSalsReturn(connectingUser, MCode, IMEINO1);
            if (result.status == "ok")
            {
                return Ok(result);
            }

            return BadRequest(result.result);
        }

        [HttpGet]
        [Authorize]
        [Route("api/getAllProductColor")]
        public async Task<IActionResult> getAllProductColor(string MCode)
        {
            ConnectingUser connectingUser = _appState.GetConnectingUser(Request);
            FunctionResponse result = await _productColorDAL.getAllProductColor(connectingUser);
            if (result.status == "ok")
            {
                return Ok(result);
            }

            return BadRequest(result.result);
        }

        [HttpPost]
        [Authorize]
        [Route("api/saveNewProductColorGroup")]
        public async Task<IActionResult> saveNewProductColorGroup([FromBody] ProductColorGroupDto param)
        {
            ConnectingUser connectingUser = _appState.GetConnectingUser(Request);
            // The DTO is bound from the JSON request body and passed to the DAL without further
            // checks here.
            var result = await _productColorDAL.saveProductGroup(connectingUser, param);
            if (result.status == "ok")
            {
                var serialized = JsonConvert.SerializeObject(result, _serializerSettings);
                return Ok(serialized);
            }
            // Failure returns the whole result object, status included, unlike the GET actions,
            // which return only result.result.
            return BadRequest(result);
        }

        [HttpPost]
        [Authorize]
        [Route("api/updateProductColorGroup")]
        public async Task<IActionResult> UpdateProductColorGroup([FromBody] ProductColorGroupDto param)
        {
            ConnectingUser connectingUser = _appState.GetConnectingUser(Request);
            // Calls the same saveProductGroup method as the create action, so any difference
            // between insert and update depends on that method and the DTO contents.
            var result = await _productColorDAL.saveProductGroup(connectingUser, param);
            if (result.status == "ok")
            {
                return Ok(result);
            }
            return BadRequest(result);
        }

        [HttpPost]
        [Authorize]
        [Route("api/deleteProductColorGroup")]
        public async Task<IActionResult> DeleteColorGroup([FromBody] FunctionRequest<Color> queryObj)
        {
            ConnectingUser connectingUser = _appState.GetConnectingUser(Request);
            // The whole request wrapper is forwarded to the DAL, which decides which group to
            // delete from its contents.
            var result = await _productColorDAL.deleteProductColorGroup(connectingUser, queryObj);
            if (result.status == "ok")
            {
                var serialized = JsonConvert.SerializeObject(result, _serializerSettings);
                return Ok(serialized);
            }
            // Serialised without _serializerSettings, so the error text is compact rather than
            // indented.
            return BadRequest(JsonConvert.SerializeObject(result.result));
        }

        [HttpPost]
        [Authorize]
        [Route("api/deleteProductColor")]
        public async Task<IActionResult> deleteColor([FromBody] DeleteColorDto param)
        {
            ConnectingUser connectingUser = _appState.GetConnectingUser(Request);
            // Success returns indented JSON text of the full result, and failure returns compact
            // JSON of result.result only.
            var result = await _productColorDAL.deleteProductColor(connectingUser, param);
            if (result.status == "ok")
            {
                var serialized = JsonConvert.SerializeObject(result, _serializerSettings);
                return Ok(serialized);
            }
            return BadRequest(JsonConvert.SerializeObject(result.result));
        }
    }
}
