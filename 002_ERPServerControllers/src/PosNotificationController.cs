/*
 * Serves the connecting user's notifications over authorized HTTP endpoints: a full list, a paged
 * list, a single notification chosen by a posted query, a count, and marking one as read. Each
 * action gets the user from the request through the shared AppState and passes it to the injected
 * PosNotificationDAL. It then branches on the dynamic result's status field. A status of "ok"
 * returns 200 and any other status returns 400, with the body already turned into a JSON string by
 * Newtonsoft.
 */
using ERPServer.DataAccess;
using ERPServer.Models;
using ERPServer.Options;
using ImsPosLibraryCore.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;

namespace ERPServer.Controllers;

public class PosNotificationController : Controller
{
    private PosNotificationDAL _notificationDAL = null;
    JsonSerializerSettings _serializerSettings = null;

    AppState _appState { get; }
    public PosNotificationController(PosNotificationDAL notificationDAL, AppState appState)
    {
        _notificationDAL = notificationDAL;
        _appState = appState;
        // These settings are created once per controller instance and give indented output to
        // every action except the failure branch of getNotification.
        _serializerSettings = new JsonSerializerSettings { Formatting = Formatting.Indented };
    }
    [HttpGet]
    [Authorize]
    [Route("api/getAllNotificationList")]
    public async Task<IActionResult> getAllNotificationList()
    {
        var user = _appState.GetConnectingUser(Request);

        // Because res is dynamic, status and result are bound at runtime. A result without those
        // members throws, and this action has no handler for that.
        dynamic res = await _notificationDAL.getNotificationList(user);

        if (res.status == "ok")
        {
            var result = JsonConvert.SerializeObject(res.result, _serializerSettings);
            return Ok(result);
        }
        else
        {
            return BadRequest(JsonConvert.SerializeObject(res.result, _serializerSettings));
        }
    }

     [HttpGet]
    [Authorize]
    [Route("api/getAllNotificationPagedList")]
    public async Task<IActionResult> getAllNotificationPagedList(PagedQueryRequestDto query)
    {
        var user=_appState.GetConnectingUser(Request);
        // Without a binding attribute, MVC fills the DTO from route, query string or form values,
        // so paging, sort and filters usually come from the URL.
        dynamic res = await _notificationDAL.getNotificationPagedList(user,query.currentPage,query.maxResultCount,query.sort,query.filters);
          if (res.status == "ok") 
            {
                 var result = JsonConvert.SerializeObject(res.result, _serializerSettings);
                return Ok(result);
            }
            else
            {
                return BadRequest(JsonConvert.SerializeObject(res.result, _serializerSettings));
            }
    }

     [Authorize]
        [HttpPost]
        [Route("api/getNotification")]
        public async Task<IActionResult> getNotification([FromBody] dynamic queryObj)
        {
            // Only this action catches exceptions, returning a 400 whose body is the exception
            // message serialized as a JSON string.
            try
            {
                var user = _appState.GetConnectingUser(Request);
               dynamic res=await _notificationDAL.getNotification(user,queryObj);

                    if(res.status=="ok")
                    {
                         // Unlike the other actions, this serializes the whole res, status
                         // included, not just res.result.
                         return Ok(JsonConvert.SerializeObject(res,_serializerSettings));
                    }
                    else
                    {
                         // No serializer settings are passed here, so this error body is not
                         // indented.
                         return BadRequest(JsonConvert.SerializeObject(res.result));
                    }
               
                
            }
            catch (Exception ex)
            {

                return BadRequest(JsonConvert.SerializeObject(ex.Message));
            }
        }

        [HttpGet]
    [Authorize]
    [Route("api/getNotificationCount")]
    public async Task<IActionResult> getNotificationCount()
    {
        var user = _appState.GetConnectingUser(Request);

        dynamic res = await _notificationDAL.getNotificationCount(user);

        if (res.status == "ok")
        {
            var result = JsonConvert.SerializeObject(res.result, _serializerSettings);
            return Ok(result);
        }
        else
        {
            return BadRequest(JsonConvert.SerializeObject(res.result, _serializerSettings));
        }
    }

    [HttpGet]
    [Authorize]
    [Route("api/notificationMarkAsRead/{notificationId}")]
    public async Task<IActionResult> NotificationMarkAsRead(int notificationId)
    {
        var user = _appState.GetConnectingUser(Request);

        // A route segment that is not an integer fails binding, and because this is not an
        // ApiController the action still runs with notificationId 0.
        dynamic res = await _notificationDAL.markAsRead(user,notificationId);

        if (res.status == "ok")
        {
            var result = JsonConvert.SerializeObject(res.result, _serializerSettings);
            return Ok(result);
        }
        else
        {
            return BadRequest(JsonConvert.SerializeObject(res.result, _serializerSettings));
        }
    }

}
