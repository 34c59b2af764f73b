/*
 * Exposes authorized ASP.NET Core endpoints that save, list, delete, fetch one and import
 * company-wise selling rates. Each action first resolves the calling user from the request through
 * the shared AppState, then hands that user, plus any body or uploaded file, to the injected
 * data-access object. The DAL's status string decides the reply: "ok" gives 200 and anything else
 * gives 400. The delete, get-by-id and import actions also catch exceptions and return the message
 * as a 400 body.
 */
using ERPServer.DataAccess;
using ERPServer.Models;
using ERPServer.Options;
using ImsPosLibraryCore.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace ERPServer.Controllers
{
    public class CompanyWiseSellingRateController : Controller
    {
        private AppState _appState { get; }
        CompanyWiseSellingRateDAL _companySellingDal;
        /// <summary>
        /// Built once in the constructor with indented formatting and used for every 200 body;
        /// several 400 bodies are serialized without it and come out compact.
        /// </summary>
        private JsonSerializerSettings _serializerSettings;


        public CompanyWiseSellingRateController(CompanyWiseSellingRateDAL companySellingDal, AppState appState)
        {
            _companySellingDal = companySellingDal;
            _appState = appState;
            this._serializerSettings = new JsonSerializerSettings
            {
                Formatting = Newtonsoft.Json.Formatting.Indented
            };
        }
        #region CompnayWiseSellingRate-Save

        [HttpPost]
        [Authorize]
        [Route("api/saveCompanySellingRate")]
        public async Task<IActionResult> saveCompanySellingRate([FromBody] FunctionRequest<List<CompanyWiseSellingRate>> param)
        {
            // The user is resolved before the DAL call because every DAL method takes it as its
            // first argument; an exception here is not caught in this action.
            ConnectingUser connectingUser = _appState.GetConnectingUser(this.Request);
            var response = await _companySellingDal.saveCompanyRate(connectingUser, param);
            // Only the exact string "ok" counts as success; on any other status only
            // response.result is serialized, so the client never sees the status field.
            if (response.status == "ok")
            {
                string functionReturn = JsonConvert.SerializeObject(response, this._serializerSettings);
                return Ok(functionReturn);
            }
            else
            {
                return BadRequest(JsonConvert.SerializeObject(response.result));
            }
        }
        #endregion

        #region CompnayWiseSellingRate-CompanySellingRate
        [HttpGet]
        [Authorize]
        [Route("api/getCompanySellingRateList")]
        public async Task<IActionResult> getCompanySellingRateList()
        {
            ConnectingUser connectingUser = _appState.GetConnectingUser(this.Request);
            var response = await _companySellingDal.getCompanySellingRateList(connectingUser);
            if (response.status == "ok")
            {
                // Unlike the other actions, this one serializes only response.result on success
                // rather than the whole response object.
                string functionReturn = JsonConvert.SerializeObject(response.result, this._serializerSettings);
                return Ok(functionReturn);
            }
            else
            {
                return BadRequest(JsonConvert.SerializeObject(response.result, this._serializerSettings));
            }
        }
        #endregion
        #region CompanySellingRate-Delete
        [HttpPost]
        [Authorize]
        [Route("api/deleteCompanyRate")]
        public async Task<IActionResult> deleteCompanyRate([FromBody] FunctionRequest<CompanyWiseSellingRate> param)
        {
            // Any exception from the user lookup or the DAL becomes a 400 whose body is the
            // exception message serialized as a JSON string.
            try
            {
                ConnectingUser connectingUser = _appState.GetConnectingUser(this.Request);
                var response = await _companySellingDal.deleteCompanyRate(connectingUser, param);
                if (response.status == "ok")
                {
                    string functionReturn = JsonConvert.SerializeObject(response, this._serializerSettings);
                    return Ok(functionReturn);
                }
                else
                {
                    return BadRequest(JsonConvert.SerializeObject(response.result));
                }
            }
            catch (System.Exception exec)
            {
                return BadRequest(JsonConvert.SerializeObject(exec.Message));
            }
        }
        #endregion
        #region CompanySellingRate-getCompanyRateById

        [Authorize]
        [HttpPost]
        [Route("api/getCompanyRateByID")]
        public async Task<IActionResult> getCompanyRateByID([FromBody] FunctionRequest<CompanyWiseSellingRate> queryObj)
        {
            // Same error handling as delete: a thrown exception becomes a 400 carrying only its
            // message.
            try
            {
                ConnectingUser connectingUser = _appState.GetConnectingUser(this.Request);
                var response = await _companySellingDal.getCompanyRateByID(connectingUser, queryObj);
                if (response.status == "ok")
                {
                    string functionReturn = JsonConvert.SerializeObject(response, this._serializerSettings);
                    return Ok(functionReturn);
                }
                else
                {
                    return BadRequest(JsonConvert.SerializeObject(response.result));
                }

            }
            catch (System.Exception exec)
            {
                return BadRequest(JsonConvert.SerializeObject(exec.Message));
            }
        }
        #endregion
        #region CompanySellingRate-ImportFile
        [HttpPost]
        [Authorize]
        [Route("api/importCompanyWiseSellingRate")]
        public async Task<IActionResult> importCompanyRate()
        {
            try
            {
                ConnectingUser connectingUser = _appState.GetConnectingUser(this.Request);
                // The files come from a multipart form post rather than a JSON body, which is why
                // this action has no [FromBody] parameter.
                var file = this.Request.Form.Files;
                string filePath = string.Empty;
                foreach (var item in file)
                {
                    // GetExtension keeps the leading dot, so "Rates.XLSX" gives ".XLSX", which
                    // ToLower turns into ".xlsx" and accepts; a name with no extension gives an
                    // empty string and is rejected.
                    filePath = Path.GetExtension(item.FileName);

                    if (filePath.ToLower() != ".csv" && filePath.ToLower() != ".xlsx")
                    {
                        throw new Exception("Invalid File. File should be in csv format");
                    }
                }
                // With no files the loop never runs, so this check is the one that rejects an
                // empty upload, and it also keeps file[0] below from being read on an empty
                // collection.
                if (!file.Any())
                {
                    throw new Exception("Please select file");
                }
                // Only the first file is imported, together with the extension held in filePath
                // after the loop; with a single upload such as "a.csv", that value is ".csv".
                var response = await _companySellingDal.ImportFileForCompanyRate(connectingUser, file[0], filePath);
                if (response.status == "ok")
                {
                    string functionReturn = JsonConvert.SerializeObject(response, this._serializerSettings);
                    return Ok(functionReturn);
                }
                else
                {
                    return BadRequest(JsonConvert.SerializeObject(response.result));
                }
            }
            catch (System.Exception exec)
            {
                return BadRequest(JsonConvert.SerializeObject(exec.Message));
            }
        }
        #endregion

    }
}
