/*
 * Serves item location data through four authorized HTTP endpoints, each a thin pass-through to
 * ItemLocationDAL. Every action gets the calling user from the request through AppState, then
 * calls the data layer with that user and the query or body input. It then branches on the
 * returned status field: "ok" gives a 200 result and anything else gives a 400. The body is a
 * string already serialized with Newtonsoft.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

using ImsPosLibraryCore.Models;
using ImsPosLibraryCore.Core;
using ImsPosLibraryCore.DataAccessLayer;
using ERPServer.Options;
using ERPServer.Models;
using Newtonsoft.Json;
using ERPServer.DataAccess;

namespace ERPServer.Controllers;

public class ItemLocationController : Controller
{
    /// <summary>
    /// Built once per controller instance in the constructor. Every success response and both error
    /// responses of the last two actions use it, while the first two actions' errors use default
    /// formatting.
    /// </summary>
    private JsonSerializerSettings _serializerSettings;

    private AppState _appState { get; }

    private ItemLocationDAL _itemLocationDAL;

    public ItemLocationController(AppState appState, ItemLocationDAL itemLocationDAL)
    {
        _appState = appState;
        _itemLocationDAL = itemLocationDAL;

        _serializerSettings = new JsonSerializerSettings()
        {
            Formatting = Formatting.Indented,
        };
    }

    [HttpGet]
    [Authorize]
    [Route("api/getItemLocationInfo")]
    public async Task<IActionResult> getItemLocationInfo([FromQuery] string mcode,string barcode,string warehouse)
    {
        ConnectingUser connectingUser = _appState.GetConnectingUser(Request);

        dynamic result = await _itemLocationDAL.getItemLocationInfoAsync(connectingUser,mcode,barcode,warehouse);
        // Result is dynamic, so status and result are resolved at runtime, and a result lacking
        // either member throws instead of failing to compile.
        if (result.status == "ok")
            return new OkObjectResult(JsonConvert.SerializeObject(result,_serializerSettings));
        else
            return new BadRequestObjectResult(JsonConvert.SerializeObject(result.result));
    }

    [HttpPost]
    [Authorize]
    [Route("api/saveItemLocationInfo")]
    public async Task<IActionResult> saveItemLocation([FromBody] FunctionRequest<List<ItemLocation>> data)
    {
        ConnectingUser connectingUser = _appState.GetConnectingUser(Request);
        dynamic result = await _itemLocationDAL.saveItemLocationAsync(connectingUser,data);

        
        // Success returns the whole envelope, status included, but failure returns only its inner
        // result.
        if (result.status == "ok")
            return new OkObjectResult(JsonConvert.SerializeObject(result,_serializerSettings));
        else
            return new BadRequestObjectResult(JsonConvert.SerializeObject(result.result));
    }


    [HttpGet]
    [Authorize]
    [Route("api/getItemLocation")]
    public async Task<IActionResult> getItemLocation()
    {
        ConnectingUser connectingUser = _appState.GetConnectingUser(Request);
        dynamic result = await _itemLocationDAL.getItemLocation(connectingUser);
        // Unlike the two actions above, success returns only the inner result, not the status
        // envelope.
        if (result.status == "ok")
            return new OkObjectResult(JsonConvert.SerializeObject(result.result,_serializerSettings));
        else
            return new BadRequestObjectResult(JsonConvert.SerializeObject(result.result,_serializerSettings));
    }


    [HttpGet]
    [Authorize]
    [Route("api/getLocationDropDown")]
    public async Task<IActionResult> getLocationDropDown([FromQuery] string warehouse)
    {
        ConnectingUser connectingUser = _appState.GetConnectingUser(Request);

        dynamic result = await _itemLocationDAL.getLocationDropDown(connectingUser,warehouse);

        if (result.status == "ok")
            return new OkObjectResult(JsonConvert.SerializeObject(result.result,_serializerSettings));
        else
            return new BadRequestObjectResult(JsonConvert.SerializeObject(result.result,_serializerSettings));
    }
    
}
