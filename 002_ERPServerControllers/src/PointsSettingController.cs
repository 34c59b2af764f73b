/*
 * Exposes authorized HTTP endpoints for point settings and membership categories. Every action
 * follows the same path: it resolves the calling user from the request through AppState, hands
 * that user and any request data to PointSettingDal, and checks the returned status. A status of
 * "ok" becomes a 200 response and anything else becomes a 400 response. Response bodies are JSON
 * text built here with Newtonsoft, not objects left for the framework to serialize. The list
 * endpoints send only the payload, while the save, get-master and delete-master endpoints send the
 * whole DAL result on success.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using ERPServer.DataAccess;
using ERPServer.Options;
using System;
using System.Collections.Generic;
using ImsPosLibraryCore.Models;
using System.Threading.Tasks;

namespace ERPServer.Controllers
{
    public class PointsSettingController:Controller
    {
        PointSettingDal _pointDal;
        /// <summary>
        /// Shared by every action; indented output makes the JSON text human-readable. Some error
        /// paths serialize without it and so produce compact JSON.
        /// </summary>
        JsonSerializerSettings _serializerSettings;
        private AppState _appState { get; }
        public PointsSettingController(PointSettingDal pointDal,AppState appState)
        {
            _pointDal = pointDal;
            _appState = appState;
            _serializerSettings = new JsonSerializerSettings()
            {
                Formatting = Formatting.Indented
            };
        }

        [HttpGet]
        [Authorize]
        [Route("api/getPointList")]
        public async Task<IActionResult> GetPointList()
        {
            // The user is looked up on every call rather than cached, and is passed to the data
            // layer with the query.
            var user = _appState.GetConnectingUser(this.Request);
            var result = await _pointDal.getPointSettingList(user);
            if (result.status == "ok")
            {
                // Only the payload (result.result) is serialized, so the client never sees the
                // status field on success.
                var settings = JsonConvert.SerializeObject(result.result, _serializerSettings);
                return new OkObjectResult(settings);
            }
            else
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(result.result, _serializerSettings));
            }
        }

        [HttpGet]
        [Authorize]
        [Route("api/getMembershipCategoryList")]
        public async Task<IActionResult> GetMembershipCategoryList()
        {
            var user = _appState.GetConnectingUser(this.Request);
            var result = await _pointDal.getMemberShipCategoryList(user);
            if (result.status == "ok")
            {
                var settings = JsonConvert.SerializeObject(result.result, _serializerSettings);
                return new OkObjectResult(settings);
            }
            else
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(result.result, _serializerSettings));
            }
        }


        /// <summary>
        /// Paging and sorting come from the query string. If currentPage or maxResultCount are
        /// absent, model binding leaves them at 0 rather than rejecting the request.
        /// </summary>
        [HttpGet]
        [Authorize]
        [Route("api/getPointSettingPagedList")]
        public async Task<IActionResult> GetUnitPagedList([FromQuery]
                                                      int currentPage,
                                                      [FromQuery]
                                                      int maxResultCount,
                                                      [FromQuery]
                                                      string sort,
                                                      [FromQuery]
                                                      string filters)
        {
            var user = _appState.GetConnectingUser(this.Request);
            // All four query values pass through unchanged, and sort and filters are interpreted
            // only by the data layer.
            var result = await _pointDal.getPointSettingPagedList(user, currentPage, maxResultCount, sort, filters);
            if (result.status == "ok")
            {
                var settings = JsonConvert.SerializeObject(result.result, _serializerSettings);
                return new OkObjectResult(settings);
            }
            else
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(result.result, _serializerSettings));
            }
        }

        [HttpPost]
        [Authorize]
        [Route("api/savePointSetting")]
        public async Task<IActionResult> saveUnit([FromBody] FunctionRequest<List<PointSetting>> param)
        {
            var user = _appState.GetConnectingUser(this.Request);
            var result = await _pointDal.savePoint(user, param);
            if (result.status == "ok")
            {
                // Unlike the list endpoints, the whole result object is serialized, including its
                // status, so the client receives the envelope and not only the saved data.
                var settings = JsonConvert.SerializeObject(result, _serializerSettings);
                return new OkObjectResult(settings);
            }
            else
            {
                // The failure body also carries the whole result but without the indented
                // settings.
                return new BadRequestObjectResult(JsonConvert.SerializeObject(result));
            }
        }

        [Authorize]
        [HttpPost]
        [Route("api/getPointMaster")]
        public async Task<IActionResult> getPointMaster([FromBody] FunctionRequest<PointSetting> queryObj)
        {
            
            // The try block covers both the user lookup and the DAL call. Any exception from
            // either becomes a 400 response instead of propagating to the framework.
            try
            {
                var user = _appState.GetConnectingUser(this.Request);
                var result = await _pointDal.getPointMaster(user, queryObj);
                if (result.status == "ok")
                {
                    var res = JsonConvert.SerializeObject(result, _serializerSettings);
                    return new OkObjectResult(res);
                }
                else
                {
                    // On a non-"ok" status only result.result is returned, so the status field is
                    // dropped from the error body.
                    return new BadRequestObjectResult(JsonConvert.SerializeObject(result.result));
                }

            }
            catch (Exception ex)
            {

                // Only the message is sent, as a JSON string literal; for example, a message of
                // abc is returned as "abc" with the quotes.
                return new BadRequestObjectResult(JsonConvert.SerializeObject(ex.Message));
            }
           
        }

        [HttpPost]
        [Authorize]
        [Route("api/deletePointMaster")]
        public async Task<IActionResult> deletePointMaster([FromBody] FunctionRequest<PointSetting> queryObj)
        {
            try
            {
                var user = _appState.GetConnectingUser(this.Request);
                // Mirrors getPointMaster: the same envelope on success, the payload alone on a
                // failed status, and the exception message on a throw.
                var result = await _pointDal.deletePointMaster(user, queryObj);
                if (result.status == "ok")
                {
                    var res = JsonConvert.SerializeObject(result, _serializerSettings);
                    return new OkObjectResult(res);
                }
                else
                {
                    return new BadRequestObjectResult(JsonConvert.SerializeObject(result.result));
                }

            }
            catch (Exception ex)
            {

                return new BadRequestObjectResult(JsonConvert.SerializeObject(ex.Message));
            }
        }
    }
}
