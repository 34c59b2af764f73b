/*
 * Exposes product hierarchy, product, group and barcode lookups as authorized HTTP endpoints that
 * hand every request straight to ProductHierarchyDAL. Each action follows the same path: resolve
 * the calling user from the request through AppState, pass that user and any query or body input
 * to the matching data-access method, then branch on the returned status string. A status of "ok"
 * becomes a 200 response and anything else becomes a 400, with the payload pre-serialized by
 * Newtonsoft.Json into a string. The only state shared across actions is the injected data-access
 * object, AppState and one indented serializer setting.
 */
using ERPServer.DataAccess;
using ERPServer.Models;
using ERPServer.Models.Dto;
using ERPServer.Options;
using ImsPosLibraryCore.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;
namespace ERPServer.Controllers
{
    /// <summary>
    /// Routes are absolute attribute routes under "api/", so no controller-level route prefix
    /// applies to these actions.
    /// </summary>
    public class ProductHierarchyController : Controller
    {
        /// <summary>
        /// Injected data-access object that does all the real work; every action delegates to one
        /// of its methods and reads back an object exposing status and result.
        /// </summary>
        private ProductHierarchyDAL _ProductHierarchyCon;
        #region global
        /// <summary>
        /// Get-only property assigned once in the constructor; used solely to turn the incoming
        /// request into a ConnectingUser.
        /// </summary>
        private AppState _appState { get; }
        /// <summary>
        /// Shared by most success paths so their JSON is indented; several failure paths serialize
        /// without it and produce compact JSON instead.
        /// </summary>
        private JsonSerializerSettings _serializerSettings;
        #endregion
        public ProductHierarchyController(ProductHierarchyDAL productHierarchyCon, AppState appState)
        {
            _ProductHierarchyCon = productHierarchyCon;
            _appState = appState;
            // Only the Formatting option is set, so all other Newtonsoft defaults, such as null
            // handling and property naming, stay in effect.
            _serializerSettings = new JsonSerializerSettings() { Formatting = Newtonsoft.Json.Formatting.Indented };
        }

        /// <summary>
        /// List endpoints like this one have no try/catch, so an exception thrown by the data layer
        /// is not turned into a 400 here and is left to the pipeline.
        /// </summary>
        [HttpGet]
        [Authorize]
        [Route("api/getAllProductHierarchyList")]
        public async Task<IActionResult> getAllProductHierarchyList()
        {

            // The user is resolved from the current request before the data call, so every query
            // is scoped to whoever is calling.
            ConnectingUser conUser = _appState.GetConnectingUser(this.Request);
            var res = await _ProductHierarchyCon.getProductHierarchylList(conUser);
            // The comparison is an exact, case-sensitive string match; "OK", an empty string or
            // null all fall through to the 400 branch.
            if (res.status == "ok")
            {
                // Only res.result is sent, not the status wrapper, and it is turned into a string
                // first, so the formatter receives ready-made JSON text rather than an object.
                var result = JsonConvert.SerializeObject(res.result, _serializerSettings);
                return new OkObjectResult(result);
            }
            else
            {
                // The failure payload is also res.result, so callers see the same shape of field
                // on success and failure and must tell them apart by HTTP status.
                return new BadRequestObjectResult(JsonConvert.SerializeObject(res.result, _serializerSettings));
            }
        }

        [HttpGet]
        [Authorize]
        [Route("api/getAllProductHierarchyParentList")]
        public async Task<IActionResult> getAllProductHierarchyParentList()
        {

            ConnectingUser conUser = _appState.GetConnectingUser(this.Request);
            var res = await _ProductHierarchyCon.getProductHierarchyParentList(conUser);
            if (res.status == "ok")
            {
                var result = JsonConvert.SerializeObject(res.result, _serializerSettings);
                return new OkObjectResult(result);
            }
            else
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(res.result, _serializerSettings));
            }
        }


        /// <summary>
        /// Missing query values bind to their defaults, 0 for the ints and null for the strings,
        /// and are passed on unchecked, so any paging or filter rules are the data layer's concern.
        /// </summary>
        [HttpGet]
        [Authorize]
        [Route("api/GetAllProduct")]
        public async Task<IActionResult> GetAllProduct([FromQuery] int currentPage, [FromQuery] int maxResultCount, [FromQuery] string sort, [FromQuery] string filters)
        {
            ConnectingUser conUser = _appState.GetConnectingUser(this.Request);
            // Calls getAllProduct, a different data method from the one used by GetAllProductList
            // below, even though both take the same four paging arguments.
            var res = await _ProductHierarchyCon.getAllProduct(conUser, currentPage, maxResultCount, sort, filters    );

            if (res.status == "ok")
            {

                var result = JsonConvert.SerializeObject(res.result, _serializerSettings);
                return new OkObjectResult(result);
            }
            else
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(res.result, _serializerSettings));
            }
        }



        /// <summary>
        /// Same paging contract as GetAllProduct, but it pages over hierarchy entries rather than
        /// products.
        /// </summary>
        [HttpGet]
        [Authorize]
        [Route("api/getAllProductHierarchyPagedList")]
        public async Task<IActionResult> getAllProductHierarchyPagedList([FromQuery] int currentPage, [FromQuery] int maxResultCount, [FromQuery] string sort, [FromQuery] string filters)
        {

            ConnectingUser conUser = _appState.GetConnectingUser(this.Request);
            var res = await _ProductHierarchyCon.getProductHierarchyPagedList(conUser, currentPage, maxResultCount, sort, filters);
            if (res.status == "ok")
            {
                var result = JsonConvert.SerializeObject(res.result, _serializerSettings);
                return new OkObjectResult(result);
            }
            else
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(res.result, _serializerSettings));
            }
        }

        /// <summary>
        /// Takes an untyped JSON body; because queryObj is dynamic, the call below is bound at run
        /// time and its result res is dynamic too.
        /// </summary>
        [Authorize]
        [HttpPost]
        [Route("api/getProductHierarchy")]
        public async Task<IActionResult> getProductHierarchy([FromBody] dynamic queryObj)
        {
            // Here the try/catch matters, because a run-time binding failure on the dynamic call
            // or on res.status throws instead of failing at compile time.
            try
            {
                ConnectingUser conUser = _appState.GetConnectingUser(this.Request);
                // With a dynamic argument the overload is chosen at run time from the actual body
                // value, and its return value is awaited as dynamic.
                var res = await _ProductHierarchyCon.getProductHierarchy(conUser, queryObj);

                // res is dynamic, so a missing status member throws and is turned into a 400 by
                // the catch below.
                if (res.status == "ok")
                {

                    // Unlike the list endpoints, the whole res object, status included, is
                    // serialized on success.
                    var result = JsonConvert.SerializeObject(res, _serializerSettings);
                    return new OkObjectResult(result);
                }
                else
                {
                    // The failure path serializes only res.result and without the indented
                    // settings, so error JSON is compact.
                    return new BadRequestObjectResult(JsonConvert.SerializeObject(res.result));
                }
            }
            catch (Exception ex)
            {
                // Only the exception message reaches the caller as a JSON string; the stack trace
                // and exception type are dropped.
                return new BadRequestObjectResult(JsonConvert.SerializeObject(ex.Message));
            }

        }


        /// <summary>
        /// The body binds to a typed RequestDto of ProductHierarchyDto, so unlike the dynamic
        /// endpoints a malformed body fails during model binding before this method runs.
        /// </summary>
        [HttpPost]
        [Authorize]
        [Route("api/saveProductHierarchy")]
        public async Task<IActionResult> saveProductHierarchy([FromBody] RequestDto<ProductHierarchyDto> param)
        {

            ConnectingUser conUser = _appState.GetConnectingUser(this.Request);
            // Validation and persistence both happen inside the data layer; this action adds no
            // checks of its own.
            var res = await _ProductHierarchyCon.saveProductHierarchy(conUser, param);

            if (res.status == "ok")
            {
                // The full result wrapper is returned on success, so callers get the status field
                // as well as the data.
                var result = JsonConvert.SerializeObject(res, _serializerSettings);
                return new OkObjectResult(result);
            }
            else
            {
                // There is no try/catch here, so only failures that the data layer reports through
                // status reach this 400 branch.
                return new BadRequestObjectResult(JsonConvert.SerializeObject(res.result));
            }
        }



        /// <summary>
        /// Query parameters are forwarded in the same order as the method signature: page, page
        /// size, sort, then filters.
        /// </summary>
        [HttpGet]
        [Authorize]
        [Route("api/getAllProductList")]
        public async Task<IActionResult> GetAllProductList([FromQuery] int currentPage, [FromQuery] int maxResultCount, [FromQuery] string sort, [FromQuery] string filters)
        {
            ConnectingUser conUser = _appState.GetConnectingUser(this.Request);
            var res = await _ProductHierarchyCon.getAllProductList(conUser, currentPage, maxResultCount, sort, filters);

            if (res.status == "ok")
            {

                var result = JsonConvert.SerializeObject(res.result, _serializerSettings);
                return new OkObjectResult(result);
            }
            else
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(res.result, _serializerSettings));
            }
        }


        /// <summary>
        /// Pages over groups with the same query contract as the product and hierarchy list
        /// endpoints above.
        /// </summary>
        [HttpGet]
        [Authorize]
        [Route("api/getAllGroupList")]
        public async Task<IActionResult> getAllGroupList([FromQuery] int currentPage, [FromQuery] int maxResultCount, [FromQuery] string sort, [FromQuery] string filters)
        {
            ConnectingUser conUser = _appState.GetConnectingUser(this.Request);
            var res = await _ProductHierarchyCon.getAllGroupList(conUser, currentPage, maxResultCount, sort, filters);

            if (res.status == "ok")
            {

                var result = JsonConvert.SerializeObject(res.result, _serializerSettings);
                return new OkObjectResult(result);
            }
            else
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(res.result, _serializerSettings));
            }
        }


        /// <summary>
        /// Follows the same dynamic-body pattern as getProductHierarchy, so run-time binding errors
        /// are reported as 400 with the exception message.
        /// </summary>
        [Authorize]
        [HttpPost]
        [Route("api/getProductGroupListByID")]
        public async Task<IActionResult> getProductGroupListByID([FromBody] dynamic queryObj)
        {
            try
            {
                ConnectingUser conUser = _appState.GetConnectingUser(this.Request);
                var res = await _ProductHierarchyCon.getProductGroupListByID(conUser, queryObj);

                if (res.status == "ok")
                {

                    var result = JsonConvert.SerializeObject(res, _serializerSettings);
                    return new OkObjectResult(result);
                }
                else
                {
                    return new BadRequestObjectResult(JsonConvert.SerializeObject(res.result));
                }
            }
            catch (Exception ex)
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(ex.Message));
            }

        }
        /// <summary>
        /// Customer history lookup driven by an untyped JSON body and bound at run time like the
        /// other dynamic endpoints.
        /// </summary>
        [Authorize]
        [HttpPost]
        [Route("api/getProductCustomerHistory")]
        public async Task<IActionResult> getProductCustomerHistory([FromBody] dynamic queryObj)
        {
            try
            {
                ConnectingUser conUser = _appState.GetConnectingUser(this.Request);
                var res = await _ProductHierarchyCon.getProductCustomerHistory(conUser, queryObj);

                if (res.status == "ok")
                {

                    var result = JsonConvert.SerializeObject(res, _serializerSettings);
                    return new OkObjectResult(result);
                }
                else
                {
                    // Unlike its neighbours, this failure path serializes the whole res, so the
                    // error body includes status and not just result.
                    return new BadRequestObjectResult(JsonConvert.SerializeObject(res));
                }
            }
            catch (Exception ex)
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(ex.Message));
            }

        }

        /// <summary>
        /// Product lookup by an identifier taken from the dynamic body; the success body is the
        /// full result wrapper.
        /// </summary>
        [Authorize]
        [HttpPost]
        [Route("api/getProductListByID")]
        public async Task<IActionResult> getProductListByID([FromBody] dynamic queryObj)
        {
            try
            {
                ConnectingUser conUser = _appState.GetConnectingUser(this.Request);
                var res = await _ProductHierarchyCon.getProductListByID(conUser, queryObj);

                if (res.status == "ok")
                {

                    var result = JsonConvert.SerializeObject(res, _serializerSettings);
                    return new OkObjectResult(result);
                }
                else
                {
                    return new BadRequestObjectResult(JsonConvert.SerializeObject(res.result));
                }
            }
            catch (Exception ex)
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(ex.Message));
            }

        }

        /// <summary>
        /// Takes its barcode input inside a JSON body, while getMCODEusingBARCODE below takes it
        /// from the URL path.
        /// </summary>
        [Authorize]
        [HttpPost]
        [Route("api/getMCODEusingBCODE")]
        public async Task<IActionResult> getMCODEusingBCODE([FromBody] dynamic queryObj)
        {
            try
            {
                ConnectingUser conUser = _appState.GetConnectingUser(this.Request);
                var res = await _ProductHierarchyCon.getMCODEusingBCODE(conUser, queryObj);

                if (res.status == "ok")
                {

                    var result = JsonConvert.SerializeObject(res, _serializerSettings);
                    return new OkObjectResult(result);
                }
                else
                {
                    return new BadRequestObjectResult(JsonConvert.SerializeObject(res.result));
                }
            }
            catch (Exception ex)
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(ex.Message));
            }

        }






        /// <summary>
        /// BCODE is bound from the {BCODE} route segment, so a value containing a slash would not
        /// match this route.
        /// </summary>
        [Authorize]
        [HttpGet]
        [Route("api/getMCODEusingBARCODE/{BCODE}")]
        public async Task<IActionResult> getMCODEusingBARCODE(string BCODE)
        {
            try
            {
                ConnectingUser conUser = _appState.GetConnectingUser(this.Request);
                // The argument is a plain string, so unlike the dynamic-body actions this call is
                // bound at compile time.
                var res = await _ProductHierarchyCon.getMCODEusingBARCODE(conUser, BCODE);

                if (res.status == "ok")
                {

                    var result = JsonConvert.SerializeObject(res, _serializerSettings);
                    return new OkObjectResult(result);
                }
                else
                {
                    // Both branches here serialize the whole res with indentation, so success and
                    // failure bodies share one shape.
                    return new BadRequestObjectResult(JsonConvert.SerializeObject(res, _serializerSettings));
                }
            }
            catch (Exception ex)
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(ex.Message));
            }

        }




    }
}
