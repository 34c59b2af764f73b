/*
 * Exposes three authorized HTTP endpoints that list, save and delete menu item attributes. Each
 * action gets the calling user from the request through the shared AppState and passes it, along
 * with any body, to MenuItemAttributesDAL. It then serializes the DAL's result with indented JSON
 * settings. A status of "ok" returns 200, and any other status returns 400 with the same
 * serialized result as the body.
 */
using ERPServer.DataAccess;
using ERPServer.Models;
using ERPServer.Models.Dto;
using ERPServer.Options;
using ImsPosLibraryCore.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;

namespace ERPServer.Controllers
{
    public class MenuItemAttributesController : ControllerBase
    {
        private MenuItemAttributesDAL _MenuItemAttributesDAL;
        private JsonSerializerSettings _serializerSettings;
        private AppState _appState { get; }

        public MenuItemAttributesController(MenuItemAttributesDAL  menuItemAttributesDAL, AppState appState)
        {
            _appState = appState;
            _MenuItemAttributesDAL =  menuItemAttributesDAL;
            // These settings are built once per controller instance and reused by every action;
            // indentation changes only the layout of the returned JSON text.
            _serializerSettings = new JsonSerializerSettings { Formatting = Formatting.Indented };
        }

        [HttpGet]
        [Authorize]
        [Route("api/getMenuItemAttributes")]
        public async Task<IActionResult> getMenuItemAttributes()
        {
            // The caller is resolved per request and handed to the DAL, which gets no other
            // identity from this controller.
            ConnectingUser USER = _appState.GetConnectingUser(Request);
            var res = await _MenuItemAttributesDAL.getAllMenuItemAttributes(USER);
            if (res.status == "ok")
            {
                var resultjson = JsonConvert.SerializeObject(res.result, _serializerSettings);
                // The result is serialized here rather than by the framework, so the response body
                // is this pre-formatted string.
                return Ok(resultjson);
            }
            else
            {
                var resultjson = JsonConvert.SerializeObject(res.result, _serializerSettings);
                // The failure path also serializes res.result, so whatever the DAL returns as
                // error detail reaches the client as is.
                return BadRequest(resultjson);
            }
        }

        [HttpPost]
        [Authorize]
        [Route("api/saveMenuItemAttributes")]
        public async Task<IActionResult> saveMenuItemAttributes([FromBody]MenuItemAttributesDto obj)
        {
            ConnectingUser USER = _appState.GetConnectingUser(Request);
            var res = await _MenuItemAttributesDAL.saveMenuItemAttributes(USER, obj);
            // The comparison is exact and case-sensitive, so a status of "OK" or null falls
            // through to the 400 branch.
            if (res.status == "ok")
            {
                var resultjson = JsonConvert.SerializeObject(res.result, _serializerSettings);
                return Ok(resultjson);
            }
            else
            {
                var resultjson = JsonConvert.SerializeObject(res.result, _serializerSettings);
                return BadRequest(resultjson);
            }
        }

        [HttpPost]
        [Authorize]
        [Route("api/deleteMenuItemAttributes")]
        public async Task<IActionResult> deleteMenuItemAttributes([FromBody]string mcode)
        {
            ConnectingUser USER = _appState.GetConnectingUser(Request);
            var res = await _MenuItemAttributesDAL.deleteMenuItemAttributes(USER, mcode);
            if (res.status == "ok")
            {
                var resultjson = JsonConvert.SerializeObject(res.result, _serializerSettings);
                return Ok(resultjson);
            }
            else
            {
                var resultjson = JsonConvert.SerializeObject(res.result, _serializerSettings);
                return BadRequest(resultjson);
            }
        }
    }
}
