/*
 * Exposes HTTP endpoints on the common controller. Most of them resolve the calling user from the
 * request through _appState, hand the work to _commonDal, and wrap its FunctionResponse in an HTTP
 * result. The usual shape is that a status of "ok" becomes a 200 carrying the response or its
 * result, and any other status becomes a 400. In most endpoints a caught exception becomes an
 * error FunctionResponse. The GST and batch-stock endpoints serialize successful responses
 * themselves with _serializerSettings, so clients receive a JSON string. Two mobile endpoints
 * ignore the request user and pick a connection from a company id in the body. The file endpoints
 * stream either a generated workbook or a sample file from wwwroot.
 */
using ERPServer.DataAccess;
using ImsPosLibraryCore.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Extensions.FileProviders;
using ImsPosLibraryCore.BusinessModels;
using PDFCreator.Models.PrintingModel;
using Newtonsoft.Json.Linq;
using System.Reflection.Metadata.Ecma335;
using Microsoft.IdentityModel.Tokens;
using ERPServer.Options;
namespace ERPServer.Controllers
{
	public partial class CommonController : Controller
	{
		/// <summary>
		/// Throwing on a null body sends it through the catch, so a missing body yields a 200
		/// response whose status is "error" rather than a 400.
		/// </summary>
		[HttpPost]
		[Authorize]
		[Route("api/getbatchWithAlternateUnitList")]
		public async Task<IActionResult> getbatchWithAlternateUnitList([FromBody] ERPServer.Models.ItemParametersClass mcodeRequest)
		{
			try
			{
				if (mcodeRequest == null)
				{
					throw (new Exception("request body is empty"));
				}
				var connectingUser = _appState.GetConnectingUser(Request);

				// The DAL result is returned unchanged whatever its status, because this endpoint
				// has no ok/error split.
				var response = await _commonDal.getbatchWithAlternateUnitList(connectingUser, mcodeRequest);

				return new OkObjectResult(response);
			}
			catch (Exception ex)
			{
				return new OkObjectResult(new FunctionResponse { status = "error", result = "Error on controller on getting item from barcode." + "Error details:" + ex.Message });
			}
		}


		/// <summary>
		/// requestType is bound from the route as an int. The other filters come from the query
		/// string and are forwarded to the DAL as they arrive, so an omitted one is passed as null.
		/// </summary>
		[HttpGet]
		[Authorize]
		[Route("api/getAccountWiseTrnAmount/{requestType}")]
		public async Task<IActionResult> getAccountWiseTrnAmount([FromRoute] int requestType, [FromQuery] string trnDate, [FromQuery] string companyId, [FromQuery] string acid, [FromQuery] string division )
		{
			try
			{
				var connectingUser = _appState.GetConnectingUser(Request);

				var response = await _commonDal.getAccountWiseTrnAmount(connectingUser, requestType, trnDate, companyId, acid, division);
				return new OkObjectResult(response);
			}
			catch (Exception ex)
			{
				return new OkObjectResult(new FunctionResponse { status = "error", result = "Error on controller on getting item from barcode." + "Error details:" + ex.Message });
			}
		}

		/// <summary>
		/// A non-ok DAL status becomes a 400 carrying only response.result, while an exception
		/// still becomes a 200 with an error status, so callers must check both the HTTP code and
		/// the status field.
		/// </summary>
		[Route("api/getInvoiceData")]
		[Authorize]
		[HttpPost]
		public async Task<IActionResult> getInvoiceDataAsync([FromBody] object VoucherObj)
		{
			trnmain_header billheader = new trnmain_header();

			try
			{
				var connectingUser = _appState.GetConnectingUser(Request);

				// VoucherObj is forwarded as an untyped object, and loadBillDataForInvoice is what
				// interprets its shape.
				var response = await _commonDal.loadBillDataForInvoice(connectingUser, VoucherObj);
				if (response.status == "ok")
				{
					return new OkObjectResult(response);
				}

				return new BadRequestObjectResult(response.result);
			}
			catch (Exception ex)
			{
				return new OkObjectResult(new FunctionResponse { status = "error", result = "Error in Getting Bill Info Error:" + ex.Message });
			}
		}

		[HttpGet]
		[Authorize]
		[Route("api/getPartyBalanceAmount")]
		public async Task<IActionResult> getPartyBalanceAmount([FromQuery] string acid)
		{
			try
			{
				var connectingUser = _appState.GetConnectingUser(Request);

				var response = await _commonDal.getPartyBalanceAmount(connectingUser, acid);
				return new OkObjectResult(response);
			}
			catch (Exception ex)
			{
				return new OkObjectResult(new FunctionResponse { status = "error", result = "Error on controller on getting Account Balance." + "Error details:" + ex.Message });
			}
		}
		/// <summary>
		/// endDate has no binding attribute, but as a simple type it can still be bound from the
		/// query string by name. An omitted date binds to default(DateTime), and that value is what
		/// reaches the DAL.
		/// </summary>
		[HttpGet]
		[Authorize]
		[Route("api/getGstType")]
		public async Task<IActionResult> getGstType([FromQuery] DateTime startDate, DateTime endDate)
		{
			try
			{
				var connectingUser = _appState.GetConnectingUser(Request);

				var response = await _commonDal.getGstType(connectingUser, startDate, endDate);
				if (response.status == "ok")
				{
					// Serializing here with _serializerSettings makes the body an
					// already-serialized string of the whole FunctionResponse, not an object left
					// for the framework to format.
					string modifiedResponseResult = JsonConvert.SerializeObject(response, _serializerSettings);

					return new OkObjectResult(modifiedResponseResult);
				}
				// The failure path serializes only response.result, and it does so without
				// _serializerSettings.
				return new BadRequestObjectResult(JsonConvert.SerializeObject(response.result));
			}
			catch (Exception ex)
			{
				return new OkObjectResult(new FunctionResponse { status = "error", result = ex.Message });
			}
		}
		/// <summary>
		/// Follows the same flow as getGstType, with gstid forwarded alongside the date range.
		/// </summary>
		[HttpGet]
		[Authorize]
		[Route("api/getGstSubTypeById")]
		public async Task<IActionResult> getGstSubTypeById([FromQuery] string gstid, DateTime startDate, DateTime endDate)
		{
			try
			{
				var connectingUser = _appState.GetConnectingUser(Request);

				var response = await _commonDal.getGstSubTypeById(connectingUser, gstid, startDate, endDate);
				if (response.status == "ok")
				{
					string modifiedResponseResult = JsonConvert.SerializeObject(response, _serializerSettings);

					return new OkObjectResult(modifiedResponseResult);
				}
				return new BadRequestObjectResult(JsonConvert.SerializeObject(response.result));
			}
			catch (Exception ex)
			{
				return new OkObjectResult(new FunctionResponse { status = "error", result = ex.Message });
			}
		}


		/// <summary>
		/// Follows the same flow again, forwarding both gstid and gstSubType. Clients reach it
		/// through the route, not through the C# method name.
		/// </summary>
		[HttpGet]
		[Authorize]
		[Route("api/getGstSubTypeDetailById")]
		public async Task<IActionResult> getGstSubgetGstSubTypeDetailByIdTypeById([FromQuery] string gstid, string gstSubType, DateTime startDate, DateTime endDate)
		{
			try
			{
				var connectingUser = _appState.GetConnectingUser(Request);

				var response = await _commonDal.getGstSubTypeDetailById(connectingUser, gstid, gstSubType, startDate, endDate);
				if (response.status == "ok")
				{
					string modifiedResponseResult = JsonConvert.SerializeObject(response, _serializerSettings);

					return new OkObjectResult(modifiedResponseResult);
				}
				return new BadRequestObjectResult(JsonConvert.SerializeObject(response.result));
			}
			catch (Exception ex)
			{
				return new OkObjectResult(new FunctionResponse { status = "error", result = ex.Message });
			}
		}


		/// <summary>
		/// Builds the GST workbook in the DAL, saves it into memory and streams it back. An
		/// exception is rethrown, so here failures reach the framework's error handling instead of
		/// becoming an error FunctionResponse.
		/// </summary>
		[HttpPost]
		[Authorize]
		[Route("api/loadGSTReport")]
		public async Task<IActionResult> loadGstReport([FromBody] object gst)
		{
			try
			{
				var connectingUser = _appState.GetConnectingUser(Request);
				var workbook = await _commonDal.GetGSTExcelReport(connectingUser, gst);
				var memoryStream = new MemoryStream();
				workbook.SaveAs(memoryStream);
				// The rewind is needed because SaveAs leaves the position at the end, and the file
				// result would otherwise start reading there and send none of the workbook bytes.
				memoryStream.Position = 0;

				// The stream is handed to the returned file result, which writes and disposes it.
				// The download name is just ".xlsx".
				return File(memoryStream, "application/vnd.ms-excel", ".xlsx");
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}
		/// <summary>
		/// Renders value as JSON using the given settings and returns the UTF-8 bytes of that text.
		/// </summary>
		public byte[] Serialize(object value, JsonSerializerSettings jsonSerializerSettings)
		{
			string jsonString = JsonConvert.SerializeObject(value, jsonSerializerSettings);
			return Encoding.UTF8.GetBytes(jsonString);
		}


		/// <summary>
		/// There is no try/catch, so DAL exceptions propagate to the framework. A prefix of "PO"
		/// reads RMD_ORDERMAIN and every other prefix reads TRNMAIN, and the prefix is also passed
		/// to the DAL.
		/// </summary>
		[Route("api/getordermainListForEdit/{prefix}")]
		[Authorize]
		[HttpGet]
		public async Task<IActionResult> getordermainListForEdit(string prefix, [FromQuery] int currentPage, [FromQuery] int maxResultCount, [FromQuery] string sort, [FromQuery] string filters, object OrderBy = null)
		{
			var connectingUser = _appState.GetConnectingUser(Request);
			FunctionResponse response = new FunctionResponse { status = "error", result = "invalid mode" };
			string tableName = "TRNMAIN";
			if (prefix == "PO")
			{
				tableName = "RMD_ORDERMAIN";
			}
			response = await _commonDal.getordermainListForEdit(connectingUser, tableName, currentPage, maxResultCount, sort, filters, prefix);
			var modifiedResponseResult = JsonConvert.SerializeObject(response);
			// On success only response.result is returned, so clients get the paged payload
			// without the status wrapper. On failure the 400 carries result serialized to JSON.
			if (response.status == "ok")
			{
				return new OkObjectResult(response.result);
			}

			return new BadRequestObjectResult(JsonConvert.SerializeObject(response.result));
		}

		/// <summary>
		/// Always reads PI_TRNMAIN_PENDING. billTo and isForCancelOrder are optional query values
		/// that default to null and false and are forwarded to the DAL.
		/// </summary>
		[Route("api/getTrnMainPITIPagedList")]
		[Authorize]
		[HttpGet]
		public async Task<IActionResult> getTrnMainPITIPagedList([FromQuery] int currentPage, [FromQuery] int maxResultCount, [FromQuery] string sort, [FromQuery] string filters, object OrderBy = null, [FromQuery] string billTo = null, [FromQuery] bool isForCancelOrder = false)
		{
			var connectingUser = _appState.GetConnectingUser(Request);
			FunctionResponse response = new FunctionResponse { status = "error", result = "invalid mode" };
			string tableName = "PI_TRNMAIN_PENDING";

			response = await _commonDal.getTrnMainPITIPagedList(connectingUser, tableName, currentPage, maxResultCount, sort, filters, billTo, isForCancelOrder);
			var modifiedResponseResult = JsonConvert.SerializeObject(response);
			if (response.status == "ok")
			{
				return new OkObjectResult(response.result);
			}

			return new BadRequestObjectResult(JsonConvert.SerializeObject(response.result));
		}

		/// <summary>
		/// Maps prefix to a sample file under wwwroot: "PI" gives a CSV and "scheme" gives an xlsx.
		/// The scheme file goes through downloadXLSXFile, and every other prefix goes through
		/// downloadFile.
		/// </summary>
		[HttpGet]
		[Authorize]
		[Route("api/downloadSample/{prefix}")]
		public async Task<IActionResult> downloadExcel(string prefix)
		{
			string name = "";
			if (prefix == "PI")
			{
				name = "purchaseImportFormat.csv";
			}
			if (prefix == "scheme")
			{
				name = "schemesampleformat.xlsx";
			}
			// GetCurrentDirectory reflects where the process was started, not where the assembly
			// lives, so wwwroot has to sit under the working directory.
			string root = Directory.GetCurrentDirectory();
			string filePath = Path.Combine(root, "wwwroot");

			string fileName = name ?? "";
			FileInfo file = new FileInfo(Path.Combine(filePath, fileName));

			if (prefix == "scheme")
			{
				return downloadXLSXFile(filePath, fileName);
			}

			return downloadFile(filePath, fileName);
		}

		/// <summary>
		/// PhysicalFileProvider resolves fileName relative to filePath. For a missing file,
		/// GetFileInfo returns a not-found entry whose CreateReadStream throws, and that exception
		/// is rethrown to the caller.
		/// </summary>
		public FileResult downloadFile(string filePath, string fileName)
		{
			try
			{
				IFileProvider provider = new PhysicalFileProvider(filePath);
				IFileInfo fileInfo = provider.GetFileInfo(fileName);
				var readStream = fileInfo.CreateReadStream();
				var mimeType = "application/vnd.ms-excel";
				return File(readStream, mimeType, fileName);
			}
			catch (Exception ex)
			{
				throw ex;
			}

		}
		/// <summary>
		/// Matches downloadFile except that the content type marks the stream as an OpenXML
		/// spreadsheet. The opened file stream belongs to the returned result.
		/// </summary>
		public FileResult downloadXLSXFile(string filePath, string fileName)
		{
			try
			{
				IFileProvider provider = new PhysicalFileProvider(filePath);
				IFileInfo fileInfo = provider.GetFileInfo(fileName);
				var readStream = fileInfo.CreateReadStream();
				var mimeType = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
				return File(readStream, mimeType, fileName);
			}
			catch (Exception ex)
			{
				throw ex;
			}

		}

		/// <summary>
		/// Uses the same paged-list flow on STOCK_SETTLEMENT_MAIN_APPEND, with no try/catch, and
		/// returns only result on success.
		/// </summary>
		[Route("api/getUnapprovedStockSettlementPagedList")]
		[Authorize]
		[HttpGet]
		public async Task<IActionResult> getUnapprovedStockSettlementPagedList([FromQuery] int currentPage, [FromQuery] int maxResultCount, [FromQuery] string sort, [FromQuery] string filters, object OrderBy = null, [FromQuery] string billTo = null, [FromQuery] bool isForCancelOrder = false)
		{
			var connectingUser = _appState.GetConnectingUser(Request);
			FunctionResponse response = new FunctionResponse { status = "error", result = "invalid mode" };
			string tableName = "STOCK_SETTLEMENT_MAIN_APPEND";

			response = await _commonDal.getUnapprovedStockSettlementPagedList(connectingUser, tableName, currentPage, maxResultCount, sort, filters, billTo, isForCancelOrder);
			var modifiedResponseResult = JsonConvert.SerializeObject(response);
			if (response.status == "ok")
			{
				return new OkObjectResult(response.result);
			}

			return new BadRequestObjectResult(JsonConvert.SerializeObject(response.result));
		}

		/// <summary>
		/// Uses the same paged-list flow on STOCK_SETTLEMENT_MAIN_TMP through its own DAL method.
		/// </summary>
		[Route("api/getSTOCK_SETTLEMENT_MAIN_TMPPagedList")]
		[Authorize]
		[HttpGet]
		public async Task<IActionResult> getSTOCK_SETTLEMENT_MAIN_TMPPagedList([FromQuery] int currentPage, [FromQuery] int maxResultCount, [FromQuery] string sort, [FromQuery] string filters, object OrderBy = null, [FromQuery] string billTo = null, [FromQuery] bool isForCancelOrder = false)
		{
			var connectingUser = _appState.GetConnectingUser(Request);
			FunctionResponse response = new FunctionResponse { status = "error", result = "invalid mode" };
			string tableName = "STOCK_SETTLEMENT_MAIN_TMP";

			response = await _commonDal.getSTOCK_SETTLEMENT_MAIN_TMPPagedList(connectingUser, tableName, currentPage, maxResultCount, sort, filters, billTo, isForCancelOrder);
			var modifiedResponseResult = JsonConvert.SerializeObject(response);
			if (response.status == "ok")
			{
				return new OkObjectResult(response.result);
			}

			return new BadRequestObjectResult(JsonConvert.SerializeObject(response.result));
		}

		/// <summary>
		/// Works as a two-step lookup. First getSqlStringForMasterPagedList turns tag and billTo
		/// into a query plus its default sort field. A null answer means the tag is unknown and
		/// yields a 400 with "tag not found". Otherwise the query and default sort go to the
		/// generic paging call along with the client's sort and filters.
		/// </summary>
		[Authorize]
		[HttpGet]
		[Route("api/getMasterPagedListOfAny")]
		public async Task<IActionResult> getMasterPagedListOfAny([FromQuery] int currentPage, [FromQuery] int maxResultCount, [FromQuery] string sort, [FromQuery] string filters, object OrderBy = null, [FromQuery] string billTo = null, [FromQuery] string tag = null)
		{
			try
			{
				var connectingUser = _appState.GetConnectingUser(Request);
				var sqlquery = _commonDal.getSqlStringForMasterPagedList(connectingUser, tag, billTo);

				if (sqlquery == null)
				{
					return new BadRequestObjectResult(JsonConvert.SerializeObject("tag not found"));
				}

				var response = await _commonDal.getMasterPagedListOfAny(connectingUser, currentPage, maxResultCount, sort, filters, sqlquery.sqlquery, sqlquery.defaultSortingField);
				if (response.status == "ok")
				{
					return new OkObjectResult(response.result);
				}

				return new BadRequestObjectResult(JsonConvert.SerializeObject(response.result));
			}
			catch (Exception ex)
			{
				// Here an exception becomes a 400 with its message serialized, rather than the 200
				// error response most endpoints above return.
				return new BadRequestObjectResult(JsonConvert.SerializeObject(ex.Message));
			}
		}

		/// <summary>
		/// On failure the whole FunctionResponse, status included, is serialized into the 400 body
		/// rather than only its result.
		/// </summary>
		[Authorize]
		[HttpPost]
		[Route("api/getInvoiceListByDate")]
		public async Task<IActionResult> getInvoiceListByDate([FromBody] object filterObject)
		{
			try
			{
				var connectingUser = _appState.GetConnectingUser(Request);

				var response = await _commonDal.invoiceListByDate(connectingUser, filterObject);

				if (response.status == "ok")
				{
					return new OkObjectResult(response);
				}

				return new BadRequestObjectResult(JsonConvert.SerializeObject(response));
			}
			catch (Exception ex)
			{
				return new BadRequestObjectResult(JsonConvert.SerializeObject(ex.Message));
			}
		}

		/// <summary>
		/// This endpoint runs without authentication, so there is no request user. The body must
		/// hold a MobileBillingList under "data", and its COMPANYID selects the connection through
		/// getDomainConnectionStringFromCompanyID. Every outcome, failures included, is returned as
		/// a FunctionResponse object.
		/// </summary>
		[AllowAnonymous]
		[HttpPost]
		[Route("api/saveBillFromMobile")]
		public async Task<ImsPosLibraryCore.Models.FunctionResponse> saveBillFromMobileBilling([FromBody] object param)
		{
			try
			{
				// The cast yields a JObject only when the body was bound by Newtonsoft.Json.
				// Otherwise, or when "data" is absent, a null dereference follows and the catch
				// turns it into an error response.
				JObject jObject = param as JObject;
				JToken mobileBillingListEntity = jObject.GetValue("data");
				JsonSerializerSettings settings = new JsonSerializerSettings();
				// With NullValueHandling.Ignore, DTO members keep their default values wherever
				// the JSON has explicit nulls.
				settings.NullValueHandling = NullValueHandling.Ignore;
				ERPServer.Models.Dto.MobileBillingList mobileBillingList = JsonConvert.DeserializeObject<ERPServer.Models.Dto.MobileBillingList>(mobileBillingListEntity.ToString(), settings);

				var connectingUser = _commonDal.getDomainConnectionStringFromCompanyID(mobileBillingList.COMPANYID);

				var response = await _commonDal.saveAndroidBilling(connectingUser, mobileBillingList);

				if (response.status == "ok")
				{
					return new ImsPosLibraryCore.Models.FunctionResponse { status = "ok", result = response.result };
				}
				return new ImsPosLibraryCore.Models.FunctionResponse { status = "error", result = response.result };
			}
			catch (Exception ex)
			{
				return new ImsPosLibraryCore.Models.FunctionResponse { result = ex.Message, status = "error" };

			}
		}

		/// <summary>
		/// Follows the same flow as saveBillFromMobile, except that the parsed list is saved as a
		/// sales return.
		/// </summary>
		[AllowAnonymous]
		[HttpPost]
		[Route("api/saveSalesReturnFromMobile")]
		public async Task<ImsPosLibraryCore.Models.FunctionResponse> saveSalesReturnFromMobileBilling([FromBody] object param)
		{
			try
			{
				JObject jObject = param as JObject;
				JToken mobileBillingListEntity = jObject.GetValue("data");
				JsonSerializerSettings settings = new JsonSerializerSettings();
				settings.NullValueHandling = NullValueHandling.Ignore;
				ERPServer.Models.Dto.MobileBillingList mobileBillingList = JsonConvert.DeserializeObject<ERPServer.Models.Dto.MobileBillingList>(mobileBillingListEntity.ToString(), settings);

				var connectingUser = _commonDal.getDomainConnectionStringFromCompanyID(mobileBillingList.COMPANYID);

				var response = await _commonDal.saveSalesReturnAndroidBilling(connectingUser, mobileBillingList);

				if (response.status == "ok")
				{
					return new ImsPosLibraryCore.Models.FunctionResponse { status = "ok", result = response.result };
				}
				return new ImsPosLibraryCore.Models.FunctionResponse { status = "error", result = response.result };
			}
			catch (Exception ex)
			{
				return new ImsPosLibraryCore.Models.FunctionResponse { result = ex.Message, status = "error" };

			}
		}

		/// <summary>
		/// Shares the C# name getMasterPagedListOfAny with the paged endpoint but is reached
		/// through its own route. It runs synchronously, passes only the user's connection string
		/// to getselectedItem, and serializes an anonymous ok wrapper to a string itself.
		/// </summary>
		[Authorize]
		[HttpGet]
		[Route("api/getMergedParentItem/{mcode}")]
		public ActionResult getMasterPagedListOfAny([FromRoute] string mcode)
		{
			try
			{
				var connectingUser = _appState.GetConnectingUser(Request);

				var response = _commonDal.getselectedItem(mcode, connectingUser.userConnectionString);


				return new OkObjectResult(JsonConvert.SerializeObject(new { status = "ok", result = response }));
			}
			catch (Exception ex)
			{
				return new BadRequestObjectResult(JsonConvert.SerializeObject(ex.Message));
			}
		}

		/// <summary>
		/// The null check is sent through the catch, so the endpoint answers 200 with status
		/// "error" instead of a 400.
		/// </summary>
		[HttpGet]
		[Authorize]
		[Route("api/getProductDetailsFromMCode/{mcode}")]
		public async Task<IActionResult> getItemDetailsFromBarcode([FromRoute] string mcode)
		{
			try
			{
				if (mcode == null)
				{
					throw (new Exception("request body is empty"));
				}

				var connectingUser = _appState.GetConnectingUser(Request);

				var response = await _commonDal.getProductDetailsFromMCode(connectingUser, mcode);

				return new OkObjectResult(response);
			}
			catch (Exception ex)
			{
				return new OkObjectResult(new FunctionResponse { status = "error", result = "Error on getting product detail:" + ex.Message });
			}
		}

		/// <summary>
		/// This POST variant shares the route with the GET above. data.mcode and data.vchrno select
		/// which getProductDetailsFromMCode overload runs.
		/// </summary>
		[HttpPost]
		[Authorize]
		[Route("api/getProductDetailsFromMCode")]
		public async Task<IActionResult> getItemDetailsFromBarcode([FromBody] ItemDetailsFromBarcodeModel data)
		{
			try
			{
				if (data == null)
				{
					throw (new Exception("request body is empty"));
				}

				var connectingUser = _appState.GetConnectingUser(Request);

				FunctionResponse response;

				// When vchrno is null or empty the lookup takes only mcode. For example,
				// {"mcode":"A1","vchrno":""} makes the one-argument call, while any non-empty
				// vchrno is passed along with mcode.
				if (string.IsNullOrEmpty(data.vchrno))
				{
					response = await _commonDal.getProductDetailsFromMCode(connectingUser, data.mcode);
				}
				else
				{
					response = await _commonDal.getProductDetailsFromMCode(connectingUser, data.mcode, data.vchrno);
				}

				return new OkObjectResult(response);
			}
			catch (Exception ex)
			{
				return new OkObjectResult(new FunctionResponse { status = "error", result = "Error on getting product detail:" + ex.Message });
			}
		}
		/// <summary>
		/// Only data.mcode is read from the body. Success returns the JSON string built with
		/// _serializerSettings, a non-ok status returns a 400, and an exception returns a 200 with
		/// an error status.
		/// </summary>
		[HttpPost]
		[Authorize]
		[Route("api/getbatchWiseStock")]
		public async Task<IActionResult> getbatchWiseStock([FromBody] BatchWiseStock data)
		{
			try
			{
				if (data == null)
				{
					throw (new Exception("request body is empty"));
				}

				var connectingUser = _appState.GetConnectingUser(Request);

				var response = await _commonDal.getStockBatchMCodeWise(connectingUser, data.mcode);

				if (response.status == "ok")
				{
					string modifiedResponseResult = JsonConvert.SerializeObject(response, _serializerSettings);

					return new OkObjectResult(modifiedResponseResult);
				}
				return new BadRequestObjectResult(JsonConvert.SerializeObject(response.result));
			}
			catch (Exception ex)
			{
				return new OkObjectResult(new FunctionResponse { status = "error", result = "Error on getting product detail:" + ex.Message });
			}
		}
	}
}
