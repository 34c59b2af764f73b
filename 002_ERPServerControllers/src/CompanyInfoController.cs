/*
 * An ASP.NET Core controller with four authorized endpoints for reading, saving and loading
 * company info and for getting the caller's login division. Each action identifies the caller from
 * the request through the shared AppState and passes that user to one CompanyInfoDal method. It
 * then turns the returned FunctionResponse into JSON. A status of "ok" gives a 200 response and
 * any other status gives a 400.
 */
using ERPServer.DataAccess;
using ERPServer.Options;
using ImsPosLibraryCore.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;

namespace ERPServer.Controllers
{
    public class CompanyInfoController : Controller
    {
        CompanyInfoDal _divCon;
        /// <summary>
        /// Indented formatting is used for every success body and for the error body in Get. The
        /// other three error branches serialize without these settings, so their output is compact.
        /// </summary>
        JsonSerializerSettings _serializerSettings;
        private AppState _appState { get; }
        public CompanyInfoController(CompanyInfoDal divCon, AppState appState)
        {
            _divCon = divCon;
            _appState = appState;
            _serializerSettings = new JsonSerializerSettings
            {
                Formatting = Formatting.Indented
            };
        }

        [HttpGet]
        [Authorize]
        [Route("api/getCompanyInfo")]
        public async Task<IActionResult> Get()
        {
            // The caller is resolved from the current request on each call, and the DAL receives
            // that user as its only input here.
            ConnectingUser connectingUser = _appState.GetConnectingUser(this.Request);
            FunctionResponse rslt = await _divCon.getCompanyInfo(connectingUser);
            var responseList = rslt;
            if (responseList.status == "ok")
            {
                // Only the result payload is sent here, while the other three success branches
                // serialize the whole FunctionResponse, including its status.
                string itemString = JsonConvert.SerializeObject(responseList.result, _serializerSettings);
                return Ok(itemString);
            }
            else
            {
                return BadRequest(JsonConvert.SerializeObject(responseList.result, _serializerSettings));
            }
        }

        [HttpPost]
        [Authorize]
        [Route("api/saveCompanyInfo")]
        public async Task<IActionResult> saveCompanyInfo([FromBody] Object param)
        {
            ConnectingUser connectingUser = _appState.GetConnectingUser(this.Request);
            // The body is bound as a plain object and passed on unchanged, so any shape checking
            // is left to saveCompanyInfo.
            FunctionResponse rslt = await _divCon.saveCompanyInfo(connectingUser, param);
            // Because the value is dynamic, status and result are bound at runtime, so a missing
            // member fails only when a request runs.
            dynamic responseList = rslt;
            if (responseList.status == "ok")
            {
                string itemString = JsonConvert.SerializeObject(responseList, _serializerSettings);
                return Ok(itemString);

            }
            else
            {
                return BadRequest(JsonConvert.SerializeObject(responseList.result));
            }


        }
        [HttpGet]
        [Authorize]
        [Route("api/loadCompanyInfo")]
        public async Task<IActionResult> loadCompany()
        {
            ConnectingUser connectingUser = _appState.GetConnectingUser(Request);
            FunctionResponse rslt = await _divCon.loadCompanyInfo(connectingUser);
            dynamic responseList = rslt;
            if (responseList.status == "ok")
            {
                string itemString = JsonConvert.SerializeObject(responseList, _serializerSettings);
                return Ok(itemString);
            }
            else
            {
                return BadRequest(JsonConvert.SerializeObject(responseList.result));
            }
        }
        [HttpGet]
        [Authorize]
        [Route("api/getUserLoginDivision")]
        public async Task<IActionResult> getUserLoginDivision()
        {
            ConnectingUser connectingUser = _appState.GetConnectingUser(Request);
            // Only the caller's identity decides which division comes back.
            FunctionResponse rslt = await _divCon.getUserWiseDivision(connectingUser);

            dynamic responseList = rslt;
            if (responseList.status == "ok")
            {
                string itemString = JsonConvert.SerializeObject(responseList, _serializerSettings);
                return Ok(itemString);
            }
            else
            {
                return BadRequest(JsonConvert.SerializeObject(responseList.result));
            }
        }
    }
}
