/*
 * Exposes authorized POST endpoints on the invoice controller that delegate to _performaInvoiceDal
 * and turn its status/result reply into HTTP 200 or 400. One endpoint cancels invoices from an
 * untyped JSON body. Six endpoints fetch offline-sync data. Each of those takes a URL from the
 * first element of the body, reduces it with getbaseUrl, appends a fixed offlinesync/api path and
 * passes the joined address to syncOfflineDownload. Every handler catches exceptions and returns
 * the exception message as a JSON string with 400.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using ERPServer.DataAccess;
using Newtonsoft.Json;
using ERPServer.Options;
using System.Data.SqlClient;
using ImsPosLibraryCore.Models;
using static Dapper.SqlMapper;
using System.Net.Http;
using ImsPosLibraryCore.BusinessModels;
using Microsoft.AspNetCore.Authorization;

namespace ERPServer.Controllers
{
    public partial class HOPerformaInvoiceController : Controller
    {

        /// <summary>
        /// Cancels invoices by passing the caller and the raw request body to CanInvoiceTypeWise. A
        /// reply whose status is exactly "ok" becomes 200, and any other status becomes 400.
        /// </summary>
        [Authorize]
        [HttpPost("api/cancelInvoice")]
        public async Task<IActionResult> CancelInvoices([FromBody] object data)
        {
            try
            {
                ConnectingUser _connectingUser = _appState.GetConnectingUser(Request);
                // The body is forwarded as an untyped object, so its shape is checked only inside
                // CanInvoiceTypeWise.
                var res = await _performaInvoiceDal.CanInvoiceTypeWise(_connectingUser, data);
                if (res.status == "ok")
                {
                    // The success reply is serialized with the controller's _serializerSettings
                    // and returned as a JSON string. The error branch below uses default
                    // Newtonsoft settings instead.
                    string JSONresult = JsonConvert.SerializeObject(res, _serializerSettings);
                    return Ok(JSONresult);
                }
                else
                {
                // The whole result object is echoed back, so the caller sees the status and result
                // that the data layer produced.
                return BadRequest(JsonConvert.SerializeObject(res));
                }
                
            }
            catch (Exception ex)
            {
                // Serializing the message wraps it in quotes, which gives clients a valid JSON
                // string body.
                return BadRequest(JsonConvert.SerializeObject(ex.Message));
            }
        }


        /// <summary>
        /// Downloads item data for offline use. The five endpoints below follow the same flow and
        /// differ only in the path they append.
        /// </summary>
        [HttpPost("api/syncforofflinedownloaditems")]
        [Authorize]
        public async Task<IActionResult> syncforofflinedownloaditems([FromBody] dynamic param)
        {
            try
            {
                // The body is read as an array whose first element is the source URL. A body that
                // is missing, not indexable or empty throws here and ends in the catch block as a
                // 400.
                string url = param[0].ToString();

                string baseurl = getbaseUrl(url);

                ConnectingUser _connectingUser = _appState.GetConnectingUser(Request);
                // The fixed path is appended directly with no separator added, so getbaseUrl's
                // output must end where this path can start.
                var res = await _performaInvoiceDal.syncOfflineDownload(baseurl + "offlinesync/api/downloaditems");
                if (res.status == "ok")
                {
                    // On success res is returned as an object and formatted by MVC, unlike
                    // CancelInvoices, which returns a pre-serialized string.
                    return Ok(res);
                }
                else
                {
                    // The error body is the base URL followed by the result text. When result is
                    // null, the null-conditional yields null and only the base URL is sent.
                    return BadRequest(JsonConvert.SerializeObject(baseurl + res.result?.ToString() ));
                }

            }
            catch (Exception ex)
            {
                return BadRequest(JsonConvert.SerializeObject(ex.Message));
            }
        }
        /// <summary>
        /// Same flow as the items endpoint, but fetches product prices from the
        /// downloadproductprice path.
        /// </summary>
        [HttpPost("api/syncforofflinedownloadproductprice")]
        [Authorize]
        public async Task<IActionResult> syncforofflinedownloadproductprice([FromBody] dynamic param)
        {
            try
            {
                string url = param[0].ToString();

                string baseurl = getbaseUrl(url);

                ConnectingUser _connectingUser = _appState.GetConnectingUser(Request);
                var res = await _performaInvoiceDal.syncOfflineDownload(baseurl + "offlinesync/api/downloadproductprice");
                if (res.status == "ok")
                {
                    return Ok(res);
                }
                else
                {
                    return BadRequest(JsonConvert.SerializeObject(baseurl + res.result?.ToString()));
                }

            }
            catch (Exception ex)
            {
                return BadRequest(JsonConvert.SerializeObject(ex.Message));
            }
        }

        /// <summary>
        /// Same flow, fetching batch data from the downloadbatch path.
        /// </summary>
        [HttpPost("api/syncforofflinedownloadbatch")]
        [Authorize]
        public async Task<IActionResult> syncforofflinedownloadbatch([FromBody] dynamic param)
        {
            try
            {
                string url = param[0].ToString();

                string baseurl = getbaseUrl(url);

                ConnectingUser _connectingUser = _appState.GetConnectingUser(Request);
                var res = await _performaInvoiceDal.syncOfflineDownload(baseurl + "offlinesync/api/downloadbatch");
                if (res.status == "ok")
                {
                    return Ok(res);
                }
                else
                {
                    return BadRequest(JsonConvert.SerializeObject(baseurl + res.result?.ToString()));
                }

            }
            catch (Exception ex)
            {
                return BadRequest(JsonConvert.SerializeObject(ex.Message));
            }
        }

        /// <summary>
        /// Same flow, fetching product margins. The path keeps its mixed case,
        /// downloadProductMargin, exactly as it is sent.
        /// </summary>
        [HttpPost("api/syncforofflinedownloadProductMargin")]
        [Authorize]
        public async Task<IActionResult> syncforofflinedownloadProductMargin([FromBody] dynamic param)
        {
            try
            {
                string url = param[0].ToString();

                string baseurl = getbaseUrl(url);

                ConnectingUser _connectingUser = _appState.GetConnectingUser(Request);
                var res = await _performaInvoiceDal.syncOfflineDownload(baseurl + "offlinesync/api/downloadProductMargin");
                if (res.status == "ok")
                {
                    return Ok(res);
                }
                else
                {
                    return BadRequest(JsonConvert.SerializeObject(baseurl + res.result?.ToString()));
                }

            }
            catch (Exception ex)
            {
                return BadRequest(JsonConvert.SerializeObject(ex.Message));
            }
        }


        /// <summary>
        /// Same flow, fetching schemes from the downloadschemes path.
        /// </summary>
        [HttpPost("api/syncforofflinedownloadschemes")]
        [Authorize]
        public async Task<IActionResult> syncforofflinedownloadschemes([FromBody] dynamic param)
        {
            try
            {
                string url = param[0].ToString();

                string baseurl = getbaseUrl(url);

                ConnectingUser _connectingUser = _appState.GetConnectingUser(Request);
                var res = await _performaInvoiceDal.syncOfflineDownload(baseurl + "offlinesync/api/downloadschemes");
                if (res.status == "ok")
                {
                    return Ok(res);
                }
                else
                {
                    return BadRequest(JsonConvert.SerializeObject(baseurl + res.result?.ToString()));
                }

            }
            catch (Exception ex)
            {
                return BadRequest(JsonConvert.SerializeObject(ex.Message));
            }
        }
        /// <summary>
        /// Same flow, fetching account data from the downloadaccount path.
        /// </summary>
        [HttpPost("api/syncforofflinedownloadaccount")]
        [Authorize]
        public async Task<IActionResult> syncforofflinedownloadaccount([FromBody] dynamic param)
        {
            try
            {
                string url = param[0].ToString();

                string baseurl = getbaseUrl(url);

                ConnectingUser _connectingUser = _appState.GetConnectingUser(Request);
                var res = await _performaInvoiceDal.syncOfflineDownload(baseurl + "offlinesync/api/downloadaccount");
                if (res.status == "ok")
                {
                    return Ok(res);
                }
                else
                {
                    return BadRequest(JsonConvert.SerializeObject(baseurl + res.result?.ToString()));
                }

            }
            catch (Exception ex)
            {
                return BadRequest(JsonConvert.SerializeObject(ex.Message));
            }
        }
    }
}
