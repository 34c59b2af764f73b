/*
 * Serves authorized endpoints for report format files: downloading one as a file, resetting one to
 * default, saving, deleting, listing and fetching one by name. Every action resolves the
 * ConnectingUser from the request and calls one DefaultReportFormatDAL method. A FunctionResponse
 * status of "ok" becomes a 200, and anything else becomes a 400 carrying only the response's
 * result. The download path differs from the rest: the DAL supplies a file path, and the
 * controller reads that file into memory, returns its bytes and then deletes it. Exceptions become
 * 400 responses with a serialized message; download and reset report the innermost exception's
 * message.
 */
using ERPServer.DataAccess;
using ERPServer.Models;
using ERPServer.Options;
using ImsPosLibraryCore.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace ERPServer.Controllers
{
    public class DefaultReportFormatController : Controller
    {
        private readonly DefaultReportFormatDAL _defaultReportFormatDAL;
        private readonly AppState _appState;
        private JsonSerializerSettings _serializerSettings;
        public DefaultReportFormatController(DefaultReportFormatDAL defaultReportFormatDAL, AppState appState)
        {
            _defaultReportFormatDAL = defaultReportFormatDAL;
            _appState = appState;
            _serializerSettings = new JsonSerializerSettings()
            {
                Formatting = Formatting.Indented
            };
        }

        [HttpGet]
        [Authorize]
        [Route("api/downloadReportFormat")]
        public async Task<IActionResult> downloadReportFormat([FromQuery] string reportName)
        {
            // Starts empty so the finally block can test it even when the DAL call throws or
            // returns a non-ok status before any path is known. File.Exists returns false for an
            // empty string, so nothing is deleted in that case.
            string filePath = string.Empty;
            try
            {
                ConnectingUser user = _appState.GetConnectingUser(this.Request);

                FunctionResponse functionResponse = await _defaultReportFormatDAL.downloadReportFormat(user, reportName);
                if (functionResponse.status == "ok")
                {
                    // result must hold a file path; a null result throws here and ends in the
                    // catch as a 400.
                    filePath = functionResponse.result.ToString();
                    // The whole file is read into memory first, because the finally block deletes
                    // it when the action returns, before the framework writes the response body.
                    var fileBytes = await System.IO.File.ReadAllBytesAsync(filePath);

                    // Whitespace is stripped from the download name only: a path ending in Sales
                    // Report.txt is offered as SalesReport.txt. The content type is text/plain
                    // whatever the extension.
                    return File(fileBytes, "text/plain", Regex.Replace(Path.GetFileName(filePath), @"\s", ""));
                }
                else
                {
                    return BadRequest(JsonConvert.SerializeObject(functionResponse.result));
                }

            }
            catch (Exception ex)
            {
                // GetBaseException walks inner exceptions, so the client gets the root cause's
                // message rather than a wrapper's.
                return BadRequest(JsonConvert.SerializeObject(ex.GetBaseException().Message));
            }
            finally
            {
                // Runs whether reading and returning succeed or throw, so a path taken from an ok
                // response is removed in every case and no copy is left behind.
                if (System.IO.File.Exists(filePath))
                {
                    System.IO.File.Delete(filePath);
                }
            }
        }

        [HttpGet]
        [Authorize]
        [Route("api/resetReportFormatToDefault")]
        public async Task<IActionResult> resetReportFormatToDefault([FromQuery] string reportName)
        {
            try
            {
                ConnectingUser user = _appState.GetConnectingUser(this.Request);
                FunctionResponse functionResponse = await _defaultReportFormatDAL.resetReportFormatToDefault(user, reportName);
                if (functionResponse.status== "ok")
                {
                    var data = JsonConvert.SerializeObject(functionResponse, _serializerSettings);
                    return Ok(data);
                }
                else
                {
                    return BadRequest(JsonConvert.SerializeObject(functionResponse.result));
                }
            }
            catch (Exception ex)
            {
                return BadRequest(JsonConvert.SerializeObject(ex.GetBaseException().Message));
            }
        }
        [HttpPost]
        [Authorize]
        [Route("api/saveDefaultReportFormat")]
        public async Task<IActionResult> saveDefaultReportFormat([FromBody] FunctionRequest<DefaultReportFormat> defaultReportFormats)
        {
            try
            {

                ConnectingUser user = _appState.GetConnectingUser(Request);
                // The bound request wrapper is handed to the DAL unchanged; this action does no
                // model-state or null check of its own.
                FunctionResponse functionResponse = await _defaultReportFormatDAL.saveDefaultReportFormatAsync(user, defaultReportFormats);
                if (functionResponse.status == "ok")
                {
                    var data = JsonConvert.SerializeObject(functionResponse, _serializerSettings);
                    return Ok(data);
                }
                else
                {
                    return BadRequest(JsonConvert.SerializeObject(functionResponse.result));
                }
            }
            catch (Exception ex)
            {
                return BadRequest(JsonConvert.SerializeObject(ex.Message));
            }
        }

        [HttpGet]
        [Authorize]
        [Route("api/deleteDefaultReportFormat")]
        public async Task<IActionResult> deleteDefaultReportFormat([FromQuery] string ReportName)
        {
            try
            {
                ConnectingUser user = _appState.GetConnectingUser(Request);
                FunctionResponse functionResponse = await _defaultReportFormatDAL.deleteDefaultReportFormatAsync(user, ReportName);
                if (functionResponse.status == "ok")
                {
                    var data = JsonConvert.SerializeObject(functionResponse, _serializerSettings);
                    return Ok(data);
                }
                else
                {
                    return BadRequest(JsonConvert.SerializeObject(functionResponse.result));
                }
            }
            catch (Exception ex)
            {
                return BadRequest(JsonConvert.SerializeObject(ex.Message));
            }
        }
        [HttpGet]
        [Authorize]
        [Route("api/getDefaultReportFormatList")]
        public async Task<IActionResult> getDefaultReportFormatList()
        {
            try
            {
                ConnectingUser user = _appState.GetConnectingUser(Request);
                FunctionResponse functionResponse = await _defaultReportFormatDAL.getDefaultReportFormatList(user);
                if (functionResponse.status == "ok")
                {
                    // Only result is sent on success here, so the list arrives without the status
                    // wrapper that the other successful actions include.
                    var data = JsonConvert.SerializeObject(functionResponse.result, _serializerSettings);
                    return Ok(data);
                }
                else
                {
                    return BadRequest(JsonConvert.SerializeObject(functionResponse.result));
                }
            }
            catch (Exception ex)
            {
                return BadRequest(JsonConvert.SerializeObject(ex.Message));
            }
        }
        [HttpGet]
        [Authorize]
        [Route("api/getDefaultReportFormatDetails")]
        public async Task<IActionResult> getDefaultReportFormatByName([FromQuery] string ReportName)  
        {
            try
            {
                ConnectingUser user = _appState.GetConnectingUser(Request);
                FunctionResponse functionResponse = await _defaultReportFormatDAL.getDefaultReportFormatByNameAsync(user, ReportName);
                if (functionResponse.status == "ok")
                {
                    var data = JsonConvert.SerializeObject(functionResponse, _serializerSettings);
                    return Ok(data);
                }
                else
                {
                    return BadRequest(JsonConvert.SerializeObject(functionResponse.result));
                }
            }
            catch (Exception ex)
            {
                return BadRequest(JsonConvert.SerializeObject(ex.Message));
            }
        }
    }
}
