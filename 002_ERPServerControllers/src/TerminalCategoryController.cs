/*
 * Exposes two authorized endpoints for terminal categories: one lists them and one saves a posted
 * object. Each action resolves the calling user from the request through AppState and passes that
 * user to TerminalCategoryDal. It then maps the returned status to a 200 or 400 response whose
 * body is JSON serialized by the controller itself.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;

using ImsPosLibraryCore.Core;
using ImsPosLibraryCore.BusinessModels;
using ImsPosLibraryCore.DataAccessLayer;
using ImsPosLibraryCore.Models;
using Microsoft.AspNetCore.Authorization;
using ERPServer.DataAccess;
using ERPServer.Options;

namespace ERPServer.Controllers
{
    public class TerminalCategoryController : Controller
    {
        TerminalCategoryDal _divCon;
        private AppState _appState { get; }
        private JsonSerializerSettings _serializerSettings;

        public TerminalCategoryController(TerminalCategoryDal divCon, AppState appState)
        {
            _divCon = divCon; _appState = appState;
            // Indented output applies to both success bodies and to the list failure body; the
            // save failure body is serialized without these settings.
            _serializerSettings = new JsonSerializerSettings { Formatting = Formatting.Indented };
        }


        [HttpGet]
        [Authorize]
        [Route("api/getTerminalCategoryList")]
        public async Task<IActionResult> getTerminalCategoryList()
        {
            ConnectingUser connectingUser = _appState.GetConnectingUser(this.Request);
            var result = await _divCon.getTerminalCategoryList(connectingUser);
            // Only the exact string "ok" counts as success; any other status, including null,
            // falls through to BadRequest.
            if (result.status == "ok")
            {
                var json = JsonConvert.SerializeObject(result.result, _serializerSettings);
                return Ok(json);
            }

            var json1 = JsonConvert.SerializeObject(result.result, _serializerSettings);
            return BadRequest(json1);
        }

        [HttpPost]
        [Authorize]
        [Route("api/saveTerminalCategory")]
        public async Task<IActionResult> saveTerminalCategory([FromBody] object param)
        {
            ConnectingUser connectingUser = _appState.GetConnectingUser(this.Request);
            var result = await _divCon.saveTerminalCategory(connectingUser, param);
            if (result.status == "ok")
            {
                // On success the whole response object, status included, is serialized, whereas
                // the list endpoint sends only result.result.
                var json = JsonConvert.SerializeObject(result, _serializerSettings);
                return Ok(json);
            }
            return BadRequest(JsonConvert.SerializeObject(result.result));
        }
    }
}
