/*
 * Serves brand pricing over HTTP. Each action gets the calling user from the request through
 * AppState, passes that user and any request data to BrandPricingDal, and maps the status/result
 * pair it returns to a response. A status of "ok" gives 200 with indented JSON, and any other
 * status gives 400. Every action needs an authorized caller. Only the paged-list action lacks a
 * try/catch, so its exceptions go to the framework instead of becoming a 400.
 */
using ImsPosLibraryCore.Core;
using ImsPosLibraryCore.Models;
using ERPServer.DataAccess;
using ERPServer.Models;
using ERPServer.Options;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace ERPServer.Controllers
{
    public class BrandPricingController : Controller
    {
        /// <summary>
        /// Shared by the actions' success paths so their JSON is indented.
        /// </summary>
        JsonSerializerSettings _serializerSettings;
        BrandPricingDal _pricingCon;

        /// <summary>
        /// Resolves the connecting user from each request, so the DAL calls can act on behalf of
        /// that user.
        /// </summary>
        AppState _appState { get; }

        public BrandPricingController(BrandPricingDal pricingCon, AppState appState)
        {
            _pricingCon = pricingCon;
            _appState = appState;
            _serializerSettings = new JsonSerializerSettings { Formatting = Formatting.Indented };
        }

        [HttpGet]
        [Authorize]
        [Route("api/getAllPricingList")]
        public async Task<IActionResult> getAllPricingList()
        {
            try
            {
                var connectionUser = _appState.GetConnectingUser(Request);
                var result = await _pricingCon.getAllPricingList(user: connectionUser);
                if (result.status == "ok")
                {
                    string resultToJson = JsonConvert.SerializeObject(result, _serializerSettings);
                    return Ok(resultToJson);
                }
                else
                {
                    // On failure only the result payload is returned, without the status field.
                    // The success path sends the whole wrapper.
                    return BadRequest(JsonConvert.SerializeObject(result.result, _serializerSettings));
                }
            }
            catch (Exception ex)
            {
                // Serializing the message string makes the body a quoted JSON string rather than
                // raw text.
                return BadRequest(JsonConvert.SerializeObject(ex.Message));
            }
        }

        /// <summary>
        /// The body is bound as a plain object with no typed shape, so whatever JSON the client
        /// sends goes to the DAL unchecked here.
        /// </summary>
        [HttpPost]
        [Authorize]
        [Route("api/saveBrandPricing")]
        public async Task<IActionResult> saveBrandPricing([FromBody] object param)
        {
            try
            {
                var connectionUser = _appState.GetConnectingUser(Request);
                var result = await _pricingCon.saveBrandPricing(user: connectionUser, param: param);
                if (result.status == "ok")
                {
                    string resultToJson = JsonConvert.SerializeObject(result, _serializerSettings);
                    return Ok(resultToJson);
                }
                else
                {
                    // Unlike getAllPricingList, a failed save returns the whole result, status
                    // included, without indentation.
                    return BadRequest(JsonConvert.SerializeObject(result));
                }
            }
            catch (Exception ex)
            {
                return BadRequest(JsonConvert.SerializeObject(ex.Message));
            }
        }

        [HttpPost]
        [Authorize]
        [Route("api/getBrandPricing")]
        public async Task<IActionResult> getBrandPricing([FromBody] object queryObj)
        {
            try
            {
                var connectionUser = _appState.GetConnectingUser(Request);
                // queryObj is passed to the DAL untyped, the same way saveBrandPricing passes its
                // body.
                var result = await _pricingCon.getBrandPricing(user: connectionUser, queryObj: queryObj);
                if (result.status == "ok")
                {
                    string resultToJson = JsonConvert.SerializeObject(result, _serializerSettings);
                    return Ok(resultToJson);
                }
                else
                {
                    return BadRequest(JsonConvert.SerializeObject(result.result, _serializerSettings));
                }
            }
            catch (Exception ex)
            {
                return BadRequest(JsonConvert.SerializeObject(ex.Message));
            }
        }

        /// <summary>
        /// Delete binds the body to a typed FunctionRequest&lt;BRANDPRICINGS&gt;, unlike the
        /// untyped save and get actions.
        /// </summary>
        [HttpPost]
        [Authorize]
        [Route("api/deleteBrandPricing")]
        public async Task<IActionResult> deleteBrandPricing([FromBody] FunctionRequest<BRANDPRICINGS> queryObj)
        {
            try
            {
                var connectionUser = _appState.GetConnectingUser(Request);
                var result = await _pricingCon.deleteBrandPricing(user: connectionUser, queryObj: queryObj);
                if (result.status == "ok")
                {
                    string resultToJson = JsonConvert.SerializeObject(result, _serializerSettings);
                    return Ok(resultToJson);
                }
                else
                {
                    // A failed delete sends the whole result unindented, as saveBrandPricing does.
                    return BadRequest(JsonConvert.SerializeObject(result));
                }
            }
            catch (Exception ex)
            {
                return BadRequest(JsonConvert.SerializeObject(ex.Message));
            }
        }

        /// <summary>
        /// As a GET without [FromBody], the PagedQueryRequestDto is filled by model binding from
        /// request values such as the query string.
        /// </summary>
        [HttpGet]
        [Authorize]
        [Route("api/getAllItemPagedList")]
        public async Task<IActionResult> getAllItemPagedList(PagedQueryRequestDto query)
        {
            var connectionUser = _appState.GetConnectingUser(Request);
            // currentPage is passed as skip and maxResultCount as take. How they map to rows is up
            // to the DAL. No try/catch wraps this call.
            var result = await _pricingCon.getAllItemPagedList(user: connectionUser, skip: query.currentPage, take: query.maxResultCount, sort: query.sort, filters: query.filters);
            if (result.status == "ok")
            {
                // Unlike the other actions, success returns only result.result and not the status
                // wrapper.
                string resultToJson = JsonConvert.SerializeObject(result.result, _serializerSettings);
                return Ok(resultToJson);
            }
            else
            {
                // Failure sends result.result with indentation, so the body has the same shape on
                // success and on failure.
                return BadRequest(JsonConvert.SerializeObject(result.result, _serializerSettings));
            }
        }
    }
}
