/*
 * Exposes five authorized HTTP endpoints for events, notices and their groups, all built on the
 * same pattern. Each action resolves the connecting user from the request through the shared
 * AppState, then hands that user and any input to NoticeDAL. A FunctionResponse with success set
 * is returned as 200 OK unchanged. A failed response or any thrown exception becomes 400 Bad
 * Request carrying a new FunctionResponse with only status, success and message filled in.
 */
using System;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Microsoft.Extensions.Primitives;
using ERPServer.Options;
using ImsPosLibraryCore.Models;
using ImsPosLibraryCore.BusinessModels;
using ERPServer.DataAccess;
using Microsoft.AspNetCore.Authorization;
using Newtonsoft.Json;
using ERPServer.Models;

namespace ERPServer.Controllers {
    public class NoticeController : ControllerBase {
       public NoticeDAL _noticeDAL;
       private JsonSerializerSettings _serializerSettings;

		////////////////////Injectable services in constructor////////////////////
		public AppState _appState { get; }

		/// <summary>
		/// Both services come from dependency injection, so AppState and NoticeDAL must be
		/// registered in the container or the controller cannot be created.
		/// </summary>
		public NoticeController(AppState appState, NoticeDAL noticeDAL) {
            _noticeDAL = noticeDAL;
            _appState = appState;
		}
        
        /// <summary>
        /// Unauthenticated calls are turned away by the authorization pipeline before the action
        /// body runs, so GetConnectingUser is only reached for authenticated requests.
        /// </summary>
        [Authorize]
        [HttpPost]
        [Route("api/saveEvent")]

        public IActionResult saveEvent([FromBody] NoticeModel noticeModel)
        {
            try
            {
                // The resolved user is passed into every data-access call, which lets NoticeDAL
                // scope what it reads and writes to that caller.
                ConnectingUser conUser = _appState.GetConnectingUser(Request);

               
                // The body is bound from JSON by [FromBody], so a client must send
                // application/json for noticeModel to be filled.
                FunctionResponse fResponse = _noticeDAL.saveEvent(conUser,noticeModel);
                if (fResponse.success)
                {
                    return Ok(fResponse);
                }
                else
                {
                    // The failure response is rebuilt rather than forwarded, so any data or extra
                    // fields on the DAL result are dropped and only its message reaches the
                    // client.
                    return BadRequest(new FunctionResponse
                    {
                        status = "error",
                        success = false,
                        message = fResponse.message
                    });
                }
            }
            catch (System.Exception ex)
            {
                // Every exception, including one thrown while resolving the user, is reported as
                // 400 with the exception text instead of a 500.
                return BadRequest(new FunctionResponse
                {
                    status = "error",
                    success = false,
                    message = ex.Message
                });

            }
        }

        [Authorize]
        [HttpPost]
        [Route("api/saveNotice")]

        public IActionResult saveNotice([FromForm]Notice notice)
        {
            try
            {
                // Unlike saveEvent, this action binds from a multipart form so an uploaded file
                // can travel with the notice data.
                ConnectingUser conUser = _appState.GetConnectingUser(Request);

                // The notice details arrive as a JSON string inside a form field. Malformed JSON
                // makes Newtonsoft throw, which the catch below turns into a 400.
                NoticeModel noticeModel = JsonConvert.DeserializeObject<NoticeModel>(notice.noticeDetails);
                // The uploaded file is forwarded as bound from the form, and NoticeDAL receives it
                // together with the parsed details.
                FunctionResponse fResponse = _noticeDAL.saveNotice(conUser, noticeModel, notice.file);
                if (fResponse.success)
                {
                    return Ok(fResponse);
                }
                else
                {
                    return BadRequest(new FunctionResponse
                    {
                        status = "error",
                        success = false,
                        message = fResponse.message
                    });
                }
            }
            catch (System.Exception ex)
            {
                return BadRequest(new FunctionResponse
                {
                    status = "error",
                    success = false,
                    message = ex.Message
                });

            }
        }


        [Authorize]
        [HttpGet]
        [Route("api/getEventGroups")]

        public IActionResult getEventGroups()
        {
            try
            {
                ConnectingUser conUser = _appState.GetConnectingUser(Request);

                // This GET takes no parameters, so the result depends only on the connecting user.
                FunctionResponse fResponse = _noticeDAL.getEventGroups(conUser);
                if (fResponse.success)
                {
                    return Ok(fResponse);
                }
                else
                {
                    return BadRequest(new FunctionResponse
                    {
                        status = "error",
                        success = false,
                        message = fResponse.message
                    });
                }
            }
            catch (System.Exception ex)
            {
                return BadRequest(new FunctionResponse
                {
                    status = "error",
                    success = false,
                    message = ex.Message
                });

            }
        }

        /// <summary>
        /// Clients call this action through the route api/saveGroup, not through the method name
        /// saveNoticeGroup.
        /// </summary>
        [Authorize]
        [HttpPost]
        [Route("api/saveGroup")]

        public IActionResult saveNoticeGroup([FromBody] NoticeModel noticeModel)
        {
            try
            {
                ConnectingUser conUser = _appState.GetConnectingUser(Request);


                // It reuses NoticeModel as its input, the same type that saveEvent accepts.
                FunctionResponse fResponse = _noticeDAL.saveGroup(conUser, noticeModel);
                if (fResponse.success)
                {
                    return Ok(fResponse);
                }
                else
                {
                    return BadRequest(new FunctionResponse
                    {
                        status = "error",
                        success = false,
                        message = fResponse.message
                    });
                }
            }
            catch (System.Exception ex)
            {
                return BadRequest(new FunctionResponse
                {
                    status = "error",
                    success = false,
                    message = ex.Message
                });

            }
        }

        [Authorize]
        [HttpGet]
        [Route("api/getNoticeGroups")]

        public IActionResult getNoticeGroups()
        {
            try
            {
                ConnectingUser conUser = _appState.GetConnectingUser(Request);

                // Like getEventGroups, this GET takes no input other than the connecting user, and
                // a failed DAL result is reported as 400 rather than as an empty list.
                FunctionResponse fResponse = _noticeDAL.getNoticeGroups(conUser);
                if (fResponse.success)
                {
                    return Ok(fResponse);
                }
                else
                {
                    return BadRequest(new FunctionResponse
                    {
                        status = "error",
                        success = false,
                        message = fResponse.message
                    });
                }
            }
            catch (System.Exception ex)
            {
                return BadRequest(new FunctionResponse
                {
                    status = "error",
                    success = false,
                    message = ex.Message
                });

            }
        }


    }
}
