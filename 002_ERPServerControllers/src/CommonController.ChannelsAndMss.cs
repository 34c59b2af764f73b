/*
 * Serves authorized HTTP endpoints that look up segments, channels, sub-channels, expiry dates,
 * customer transaction pages, MSS records and centrally approved prices, and that export MSS data
 * as an Excel workbook. Each action resolves the caller through _appState from the current
 * Request. It passes that ConnectingUser and the request parameters to the matching _commonDal
 * method, then branches on the status of the response that comes back. A status of exactly "ok"
 * gives a 200 response, and any other status gives a 400. Most actions turn thrown exceptions into
 * a 400 that carries only the exception message, but GetMSS and getMSSPagedList let exceptions
 * escape.
 */
using ERPServer.DataAccess;
using System;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Authorization;
using Newtonsoft.Json;
using ERPServer.Models;
using ERPServer.Options;
using ImsPosLibraryCore.Models;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using System.Data;
using ClosedXML.Excel;
using System.IO;

namespace ERPServer.Controllers
{
    public partial class CommonController : Controller
    {

        /// <summary>
        /// Returns the segment list for the calling user. On success the body is the whole
        /// serialized response object, status included, not just its result, so clients read the
        /// data from inside that wrapper.
        /// </summary>
        [Authorize]
        [HttpGet]
        [Route("api/getSegment")]
        public async Task<IActionResult> getSegment()
        {
            try
            {
                ConnectingUser connectingUser = _appState.GetConnectingUser(Request);
                var fr = await _commonDal.getSegment(connectingUser);
                // The comparison is case-sensitive, so a status such as "OK" takes the error
                // branch.
                if (fr.status == "ok")
                {
                    string jsonArray = JsonConvert.SerializeObject(fr, _serializerSettings);
                    return Ok(jsonArray);
                }
                // The error body is only the result, serialized on its own; when result is a
                // string, this gives a quoted JSON string rather than an object.
                return BadRequest(JsonConvert.SerializeObject(fr.result));
            }
            catch (Exception e)
            {
                return BadRequest(JsonConvert.SerializeObject(e.Message));
            }
        }

        /// <summary>
        /// channelParentCode comes from the query string and is passed on unchanged; when it is
        /// absent it arrives as null, and the data layer decides what that means.
        /// </summary>
        [Authorize]
        [HttpGet]
        [Route("api/getChannel")]
        public async Task<IActionResult> getChannel([FromQuery] string channelParentCode)
        {
            try
            {
                ConnectingUser connectingUser = _appState.GetConnectingUser(Request);

                var fr = await _commonDal.getChannel(connectingUser, channelParentCode);
                if (fr.status == "ok")
                {
                    string jsonArray = JsonConvert.SerializeObject(fr, _serializerSettings);
                    return Ok(jsonArray);
                }
                return BadRequest(JsonConvert.SerializeObject(fr.result));
            }
            catch (Exception e)
            {
                return BadRequest(JsonConvert.SerializeObject(e.Message));
            }
        }

        /// <summary>
        /// Same flow as getChannel, but it calls the data layer's sub-channel lookup with the same
        /// parent code parameter.
        /// </summary>
        [Authorize]
        [HttpGet]
        [Route("api/getSubChannel")]
        public async Task<IActionResult> getSubChannel([FromQuery] string channelParentCode)
        {
            try
            {
                ConnectingUser connectingUser = _appState.GetConnectingUser(Request);

                var fr = await _commonDal.getSubChannel(connectingUser, channelParentCode);
                if (fr.status == "ok")
                {
                    string jsonArray = JsonConvert.SerializeObject(fr, _serializerSettings);
                    return Ok(jsonArray);
                }
                return BadRequest(JsonConvert.SerializeObject(fr.result));
            }
            catch (Exception e)
            {
                return BadRequest(JsonConvert.SerializeObject(e.Message));
            }
        }

        /// <summary>
        /// The manufacturing date and the item code are both forwarded as raw strings with no
        /// parsing here, so a malformed date shows up only as a non-ok status or an exception, and
        /// both become a 400.
        /// </summary>
        [Authorize]
        [HttpGet]
        [Route("api/getExpiryDate")]
        public async Task<IActionResult> getExpiryDate([FromQuery] string MFGDATE, [FromQuery] string mcode)
        {
            try
            {
                ConnectingUser connectingUser = _appState.GetConnectingUser(Request);

                var fr = await _commonDal.getExpiryDate(connectingUser, MFGDATE, mcode);
                if (fr.status == "ok")
                {
                    string jsonArray = JsonConvert.SerializeObject(fr, _serializerSettings);
                    return Ok(jsonArray);
                }
                return BadRequest(JsonConvert.SerializeObject(fr.result));
            }
            catch (Exception e)
            {
                return BadRequest(JsonConvert.SerializeObject(e.Message));
            }
        }

        /// <summary>
        /// ACID comes from the route path, while model binding fills PagedQueryRequestDto with the
        /// paging and filter fields. On success only fr.result is serialized, so the body holds the
        /// page itself without the status wrapper.
        /// </summary>
        [Authorize]
        [HttpGet]
        [Route("api/getTranAccToCustPagedList/{ACID}")]
        public async Task<IActionResult> getTranAccToCustPagedList(string ACID, PagedQueryRequestDto query)
        {

            try
            {
                ConnectingUser connectingUser = _appState.GetConnectingUser(Request);
                var fr = await _commonDal.getTranAccToCustPagedList(connectingUser, ACID, query);
                if (fr.status == "ok")
                {
                    string jsonArray = JsonConvert.SerializeObject(fr.result, _serializerSettings);
                    return Ok(jsonArray);
                }
                return BadRequest(JsonConvert.SerializeObject(fr.result));
            }
            catch (Exception e)
            {
                return BadRequest(JsonConvert.SerializeObject(e.Message));
            }
        }


        [HttpGet]
        [Authorize]
        [Route("api/getMSS")]
        public async Task<IActionResult> GetMSS([FromQuery] string MSS_ID)
        {
            // There is no try/catch here, so an exception from the user lookup or the data layer
            // goes to the framework's error handling instead of becoming a 400.
            ConnectingUser connectingUser = _appState.GetConnectingUser(Request);
            var fr = await _commonDal.GetMSS(connectingUser, MSS_ID);

            if (fr.status == "ok")
            {
                // The result object is returned without serializing it first, so the framework's
                // output formatter, not _serializerSettings, decides its JSON shape.
                return Ok(fr.result);
            }
            // When the data layer sets no message, the client receives the fixed fallback text.
            return BadRequest(fr.message ?? "An error occurred");
        }

        [HttpGet]
        [Authorize]
        [Route("api/getMSSPagedList")]
        public async Task<IActionResult> getMSSPagedList(PagedQueryRequestDto query)
        {
            ConnectingUser connectingUser = _appState.GetConnectingUser(Request);
            // The DTO is unpacked into separate page, page size, sort and filter arguments rather
            // than passed whole.
            var fr = await _commonDal.getMSSPagedList(connectingUser, query.currentPage, query.maxResultCount, query.sort, query.filters);

            if (fr.status == "ok")
            {
                string jsonArray = JsonConvert.SerializeObject(fr.result, _serializerSettings);
                return Ok(jsonArray);
            }
            return BadRequest(JsonConvert.SerializeObject(fr.result, _serializerSettings));
        }


        /// <summary>
        /// Builds the MSS export entirely in memory. The data layer's result must be an array of at
        /// least five DataSets in a fixed order, and the first table of each becomes one named
        /// worksheet. A result of the wrong type or a shorter array throws, and the catch turns
        /// that into a 400 with an error FunctionResponse.
        /// </summary>
        [HttpPost]
        [Authorize]
        [Route("api/getMSSForExport")]
        public async Task<IActionResult> GetMSSForExport()
        {
            try
            {
                var result = new DataSet[5];

                ConnectingUser connectingUser = _appState.GetConnectingUser(Request);
                var fr = await _commonDal.GetMSSForExport(connectingUser);

                if (fr.status == "ok")
                {
                    result = (DataSet[])fr.result;

                    var workbook = new XLWorkbook();

                    //Add each Data Tables as Work Sheets.
                    var master1 = workbook.Worksheets.Add(result[0].Tables[0], "Master");
                    var mssHierarchy = workbook.Worksheets.Add(result[1].Tables[0], "MSS_Hierarchy");
                    var businessCategory = workbook.Worksheets.Add(result[2].Tables[0], "BusinessCategories");
                    var product = workbook.Worksheets.Add(result[3].Tables[0], "Products");
                    var productSize = workbook.Worksheets.Add(result[4].Tables[0], "ProductSizeManual");

                    master1.Row(1);
                    mssHierarchy.Row(1);
                    businessCategory.Row(1);
                    product.Row(1);
                    productSize.Row(1);

                    var memoryStream = new MemoryStream();

                    workbook.SaveAs(memoryStream);
                    // Saving leaves the stream positioned at its end, so rewinding is required;
                    // without it the file result would send an empty body.
                    memoryStream.Position = 0;

                    // The standard .xlsx content type and file name make clients treat the
                    // response as a spreadsheet download.
                    return File(memoryStream, "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet", "MSS_Export.xlsx");

                }
                // Here the whole response object, not only its result, is returned as the error
                // body.
                return BadRequest(fr);
            }
            catch (Exception e)
            {
                return BadRequest(new ImsPosLibraryCore.Models.FunctionResponse() { status = "error", result = e.Message });

            }
        }


        /// <summary>
        /// Error bodies here, including exception messages, are serialized with
        /// _serializerSettings, unlike most earlier endpoints, which serialize errors with default
        /// settings.
        /// </summary>
        [HttpGet]
        [Authorize]
        [Route("api/getApprovedPriceFromCentral")]
        public async Task<IActionResult> getApprovedPriceFromCentral(PagedQueryRequestDto dto)
        {
            try
            {
                ConnectingUser connectingUser = _appState.GetConnectingUser(Request);


                var fr = await _commonDal.getApprovedPriceFromCentral(connectingUser, dto);
                if (fr.status == "ok")
                {
                    string jsonArray = JsonConvert.SerializeObject(fr.result, _serializerSettings);
                    return Ok(jsonArray);
                }
                return BadRequest(JsonConvert.SerializeObject(fr.result, _serializerSettings));
            }
            catch (Exception e)
            {
                return BadRequest(JsonConvert.SerializeObject(e.Message, _serializerSettings));
            }
        }


    }
}
