/*
 * Serves authorized HTTP endpoints for Excel import setup: import configuration lists and saving,
 * warehouse lists, CSV templates, per-company error workbooks, stock-validation error files and
 * sample migration workbooks. Each action first resolves the calling user from the request through
 * AppState and passes that user to ExcelImportConfigDal, which returns a response whose status
 * string decides the outcome. Only the exact status "ok" counts as success; any other status
 * becomes a 400 that carries the serialized result. Workbook endpoints turn DataTable or DataSet
 * results into .xlsx files with ClosedXML, write them to a MemoryStream and return it as a file
 * download. The error-status endpoint does not call the data layer; it reads a saved workbook from
 * a wwwroot subfolder chosen by import name.
 */
using ERPServer.DataAccess;
using ERPServer.DataAccess.Helper.Extensions;

using ERPServer.Models;
using ERPServer.Options;
using ImsPosLibraryCore.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Dynamic;
using System.IO;
using System.Threading.Tasks;

namespace ERPServer.Controllers
{
    /// <summary>
    /// Holds no per-request state of its own; everything an action needs comes from the injected
    /// data layer and AppState, or from the request itself.
    /// </summary>
    public class ExcelImportConfigController : Controller
    {
        /// <summary>
        /// Data access used by every endpoint except the error-status download; each of its methods
        /// takes the connecting user as the first argument.
        /// </summary>
        private ExcelImportConfigDal rda;
        /// <summary>
        /// Indented JSON settings shared by most responses; the failure branch of saveConfig
        /// serializes without them.
        /// </summary>
        private JsonSerializerSettings _serializerSettings;
        /// <summary>
        /// Turns the incoming Request into the ConnectingUser that scopes every data-layer call.
        /// </summary>
        private AppState _appState { get; }

        /// <summary>
        /// Both dependencies come from dependency injection, and the serializer settings are built
        /// once per controller instance.
        /// </summary>
        public ExcelImportConfigController(ExcelImportConfigDal _rda, AppState appState)
        {
            rda = _rda;
            _appState = appState;
            _serializerSettings = new JsonSerializerSettings
            {
                Formatting = Formatting.Indented
            };
        }

        [HttpGet]
        [Authorize]
        [Route("api/getExcelConfigMasterList")]
        public async Task<IActionResult> getMasterList()
        {
            // The user is resolved per request, so the master list is fetched for whoever made the
            // call.
            ConnectingUser connectingUser = _appState.GetConnectingUser(Request);
            var a_ = await rda.getMasterList(connectingUser);
            // The check is an exact string comparison, so a status such as "OK" or "error" goes to
            // the 400 branch.
            if (a_.status == "ok")
            {
                // The result is serialized to a string here, so Ok receives text that is already
                // JSON rather than an object for MVC to format.
                string data = JsonConvert.SerializeObject(a_.result, _serializerSettings);
                return Ok(data);
            }
            else
                return BadRequest(JsonConvert.SerializeObject(a_.result, _serializerSettings));
        }

        [HttpGet]
        [Authorize]
        [Route("api/WarehouseList")]
        public async Task<IActionResult> getWarehouseLists()
        {
            ConnectingUser connectingUser = _appState.GetConnectingUser(Request);
            // Uses the same resolve-user, call-data-layer and status-check pattern as the master
            // list, with the result serialized only on success or failure.
            var a_ = await rda.getWarehouseLists(connectingUser);
            if (a_.status == "ok")
            {
                string data = JsonConvert.SerializeObject(a_.result, _serializerSettings);
                return Ok(data);
            }
            else
                return BadRequest(JsonConvert.SerializeObject(a_.result, _serializerSettings));
        }

        [HttpGet]
        [Authorize]
        [Route("api/getConfig/{ImportName}")]
        public async Task<IActionResult> getConfig(string ImportName)
        {
            ConnectingUser connectingUser = _appState.GetConnectingUser(Request);
            // ImportName comes from the route segment, so names containing spaces such as "Price
            // Master" arrive URL-decoded.
            var a_= await rda.getConfig(connectingUser, ImportName);
            if (a_.status == "ok")
            {
                string data = JsonConvert.SerializeObject(a_.result, _serializerSettings);
                return Ok(data);
            }
            else
                return BadRequest(JsonConvert.SerializeObject(a_.result, _serializerSettings));
        }

        [HttpPost]
        [Authorize]
        [Route("api/saveConfig")]
        public async Task<IActionResult> saveConfig([FromBody] RequestDto<IEnumerable<ExcelImportConfig>> param)
        {
            ConnectingUser connectingUser = _appState.GetConnectingUser(Request);
            // The whole request DTO, with its collection of ExcelImportConfig rows, is forwarded
            // to the data layer unchanged.
            var query = await rda.saveConfig(connectingUser, param);

            if (query.status == "ok")
            {
                // Unlike the read endpoints, success serializes the whole response object (status
                // and result), while failure sends only the result.
                var data = JsonConvert.SerializeObject(query, _serializerSettings);
                return Ok(data);
            }
            else
                return BadRequest(JsonConvert.SerializeObject(query.result));
        }

        [HttpGet]
        [Authorize]
        [Route("api/downloadCSV/{ImportName}")]
        public async Task<IActionResult> downloadCSV(string ImportName)
        {
            ConnectingUser connectingUser = _appState.GetConnectingUser(Request);
            var a_ = await rda.downloadCsv(connectingUser, ImportName);
            if (a_.status == "ok")
            {
                // The result is cast to byte[], and a non-byte result throws InvalidCastException,
                // which this method does not catch; the download is named after the route value,
                // for example "Price Master.csv".
                return File((byte[])a_.result, "application/csv", ImportName + ".csv");

            }
            // No else is needed because the success path has already returned.
            return BadRequest(JsonConvert.SerializeObject(a_.result, _serializerSettings));
        }

        [HttpGet]
        [Authorize]
        [Route("api/downloadExcelErrorStatus/{ImportName}")]
        public async Task<IActionResult> downloadExcelErrorStatus([FromRoute] string ImportName)
        {
            // Any exception in this block, such as a missing file or missing profile data, becomes
            // a 400 carrying only the exception message.
            try
            {
                ConnectingUser connectingUser = _appState.GetConnectingUser(Request);
                // The company id becomes the file-name prefix, so each company reads only its own
                // saved error workbook.
                string companyId = connectingUser.userProfile.CompanyInfo.COMPANYID;
                // Paths are built from the process working directory.
                var folderPath = Directory.GetCurrentDirectory();
                var tempPath = "";
                // Maps the display name to a wwwroot subfolder and a file base name; an unlisted
                // name returns 400 before any disk access. For example, "Product Master" maps to
                // folder ItemMaster and base name ITEM_IMPORT_FORMAT_NONGARMENT.
                switch (ImportName)
                {
                    case "Product Master":
                        tempPath = "ItemMaster";
                        ImportName = "ITEM_IMPORT_FORMAT_NONGARMENT";
                        break;
                    case "Price Master":
                        tempPath = "Price Master";
                        ImportName = "PriceMaster";
                        break;
                    case "Price Approval Master":
                        tempPath = "PriceApproval";
                        ImportName = "PriceApproval";
                        break;
                    case "Outlet Master":
                        tempPath = "OutletMaster";
                        ImportName = "OutletMaster";
                        break;
                    case "Brand Master":
                        tempPath = "Brand Master";
                        ImportName = "Brand Master";
                        break;
                    case "Sales Hierarchy Master":
                        tempPath = "Sales Hierarchy Master";
                        ImportName = "Sales Hierarchy Master";
                        break;
                    case "Opening Stocks":
                        tempPath = "OpeningStocks";
                        ImportName = "Opening Stocks";
                        break;

                    default:
                        return this.BadRequest();
                }
                // Traced for company "C01" and "Product Master":
                // {cwd}/wwwroot/ItemMaster/C01-ITEM_IMPORT_FORMAT_NONGARMENT.xlsx.
                var folderPath2 = Path.Combine(folderPath, "wwwroot", tempPath);
                var fileName = companyId + "-" + ImportName + ".xlsx";
                var filePath = Path.Combine(folderPath2, fileName);
                // Create a new DataTable
                DataTable dtSource = new DataTable();
                // The empty DataTable created above is replaced by the table read from the file;
                // any exception raised by the reader lands in the catch below.
                dtSource = await filePath.ReadFromExcelToDataTableAsync();

                var ds = dtSource;

                // Create a new Excel workbook
                var workbook = new ClosedXML.Excel.XLWorkbook();
                // The table is copied into a fresh workbook without an explicit sheet name, so
                // ClosedXML names the sheet after the DataTable's TableName.
                workbook.Worksheets.Add(ds);

                // Save the workbook to a memory stream
                var memoryStream = new MemoryStream();
                workbook.SaveAs(memoryStream);
                // Rewinds the stream after SaveAs so the file result sends the workbook from its
                // first byte instead of from the end.
                memoryStream.Position = 0;

                // Return the Excel file as a FileStreamResult
                return File(memoryStream, "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet", fileName);
            }

            catch (Exception ex)
            {
                return new BadRequestObjectResult(ex.Message);
            }
        }

        /// <summary>
        /// Returns the transfer out PI-wise stock validation status as an Excel file
        /// </summary>
        [HttpGet]
        [HttpPost]
        [Authorize]
        [Route("api/getTransferOutPIWiseStockValidationExcelStatus")]
        public async Task<IActionResult> getTransferOutPIWiseStockValidationExcelStatus([FromBody] dynamic voucherObject)
        {
            try
            {
                // This placeholder DataSet is overwritten on success; it is typed dynamic, so
                // table access below is resolved at run time.
                dynamic ds = new DataSet();
                ConnectingUser connectingUser = _appState.GetConnectingUser(Request);
                // voucherObject is dynamic, so this call is dispatched at run time and query is
                // dynamic too; its status and result are looked up only when used.
                var query =await rda.getTransferOutPIWiseStockValidationExcelStatusAsync(connectingUser, voucherObject);

                if (query.status == "ok")
                {
                    // Only the first table of the returned DataSet is exported, as sheet
                    // "Error_Status"; an empty DataSet makes Tables[0] throw, which the catch
                    // below handles.
                    ds =(DataSet) query.result;
                    var workbook = new ClosedXML.Excel.XLWorkbook();
                    workbook.Worksheets.Add(ds.Tables[0], "Error_Status");
                    var memoryStream = new MemoryStream();
                    workbook.SaveAs(memoryStream);
                    // Rewinds before returning so the whole saved workbook is streamed.
                    memoryStream.Position = 0;
                    var fileName = "Error_File.xlsx";
                    return File(memoryStream, "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet", fileName);
                }
                else
                {
                   // A non-ok response is returned whole as the 400 body, status field included.
                   return new BadRequestObjectResult(query);
                }
            }
            catch (Exception ex)
            {
                // Exceptions here produce HTTP 200 with status "error" and the message, so callers
                // must check the status field rather than the HTTP code.
                return new OkObjectResult(new FunctionResponse { status = "error", result = ex.Message });
            }
        }
        // API to view default master migration excel
        [HttpGet]
        [Authorize]
        [Route("api/downloadSampleExcelforMasterMigration")]
        public async Task<IActionResult> downloadSampleExcelforMasterMigration([FromQuery] string importName)
        {
            try
            {
                string importableFileName = "";
                string tabName = "";
                string tabName2 = "";
                dynamic ds = new DataSet();
                ConnectingUser connectingUser = _appState.GetConnectingUser(Request);
                dynamic print;
              
                // This name is served straight from a static file in wwwroot, with no data-layer
                // call and no generated workbook.
                if (importName == "Incentive Metrics Master")
                {
                    // Load the sample Excel file
                    var sampleFilePath = Path.Combine(Directory.GetCurrentDirectory(), "wwwroot", "IncentiveMetricsSample.xlsx");
                    // A missing sample file gives 404 instead of the 200-with-error reply used for
                    // exceptions.
                    if (!System.IO.File.Exists(sampleFilePath))
                    {
                        return NotFound("Sample file not found.");
                    }

                    var memoryStream = new MemoryStream();
                    // The file is copied into memory inside the using block, so the file handle is
                    // closed before the response starts streaming.
                    using (var fileStream = new FileStream(sampleFilePath, FileMode.Open))
                    {
                        await fileStream.CopyToAsync(memoryStream);
                    }
                    memoryStream.Position = 0;
                    return File(memoryStream, "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet", "IncentiveMetricsSample.xlsx");
                }

                // Every other name, including ones the switch below does not list, is sent to the
                // data layer before its file and sheet names are chosen.
                var query = await rda.downloadSampleExcelFile(connectingUser, importName);
                // Held as dynamic, so status and result on the response are read by run-time
                // binding.
                print = query;
                // Chooses the download file name and first-sheet name. Several cases set a name
                // without ".xlsx" (for example "Price Master"), and the result is used exactly as
                // set. The scheme, distributor and MSL cases set no tab name because their sheets
                // are named explicitly below.
                switch (importName)
                {
                    case "Opening Stocks With Variant":
                        importableFileName = "OpeningStockEntryWithVariant.xlsx";
                        tabName = "OpeningStockEntry";
                        break;
                    case "Customer profile":
                        importableFileName = "CustomerProfile.xlsx";
                        tabName = "CustomerProfile";
                        break;
                    case "Product Master":
                        importableFileName = "ITEM_IMPORT_FORMAT_NONGARMENT.xlsx";
                        tabName = "Product";
                        break;
                    case "Opening Stocks":
                        // Both branches pick the same file and first tab. Only when
                        // IsWelleroBreweryDMS is not 1 is tabName2 set, which later adds a second
                        // "Variant Details" sheet.
                        if(connectingUser.systemsettings.IsWelleroBreweryDMS == 1)
                        {
                            importableFileName = "OpeningStock.xlsx";
                            tabName = "Item";
                        }
                        else
                        {
                            importableFileName = "OpeningStock.xlsx";
                            tabName = "Item";
                            tabName2 = "Variant Details";
                        }
                        break;
                    case "Bulk Price Change Master":
                        importableFileName = "BulkPriceChange.xlsx";
                        tabName = "Item";
                        break;
                    case "PI":
                        importableFileName = "PurchaseInvoice.xlsx";
                        tabName = "PI";
                        break;
                    case "Product Variant":
                        importableFileName = "ProductVariant.xlsx";
                        tabName = "Variant_Details";
                        break;
                    case "DN":
                        importableFileName = "PurchaseReturn.xlsx";
                        tabName = "DN";
                        break;
                    case "IS":
                        importableFileName = "StockIssue.xlsx";
                        tabName = "IS";
                        break;
                    case "TO":
                        importableFileName = "BranchTransferOut.xlsx";
                        tabName = "TO";
                        break;
                    case "SO":
                        importableFileName = "SalesOrder.xlsx";
                        tabName = "SO";
                        break;
                    case "PO":
                        importableFileName = "PurchaseOrder.xlsx";
                        tabName = "PO";
                        break;
                    case "ItemWiseDiscountRate":
                        importableFileName = "SchemeDiscountByItem.xlsx";
                        tabName = "Scheme";
                        break;
                    case "BA":
                        importableFileName = "Batch_Adjustment.xlsx";
                        tabName = "Batch_Adjustment";
                        break;
                    case "MCAT":
                        importableFileName = "Rate_Group_Category_Wise.xlsx";
                        tabName = "Category";
                        break;
                    case "MGroup":
                    // These three import names share one template and sheet name.
                    case "Parent":
                    case "Mcode":
                        importableFileName = "Rate_Group.xlsx";
                        tabName = "Details";
                        break;
                    case "Outlet Master":
                        importableFileName = "OutletMaster.xlsx";
                        tabName = "Outlet";
                        break;
                    case "Achievement Master":
                        importableFileName = "Achievement Master";
                        tabName = "Achievement";
                        break;
                    case "Primary Scheme":
                        importableFileName = "Primary Scheme";
                        tabName = "Primary Scheme";
                        break;
                    case "Secondary Scheme Master":
                        importableFileName = "Secondary Scheme Master";
                        tabName = "Secondary Scheme";
                        break;
                    case "Budget TopUp":
                        importableFileName = "Budget TopUp";
                        tabName = "BudgetUpload";
                        break;
                    case "Brand_Size_Manual":
                        importableFileName = "brand_size_manual";
                        tabName = "brand_size_manual";
                        break;
                    case "Sales Hierarchy Master":
                        importableFileName = "Sales Hierarchy Master";
                        tabName = "Hierarchy";
                        break;
                    case "Display Master":
                        importableFileName = "Display Master";
                        tabName = "Display";
                        break;
                    case "Design Master":
                        importableFileName = "Design Master";
                        tabName = "Design";
                        break;
                    case "Outlet Classification":
                        importableFileName = "Outlet Classification";
                        tabName = "Classification";
                        break;
                    case "Incentive Master":
                        importableFileName = "Incentive Master";
                        tabName = "Incentive";
                        break;
                    case "TOT Discount":
                        importableFileName = "TOT Discount";
                        tabName = "TOT";
                        break;
                    case "Route Schedule":
                        importableFileName = "Route Schedule";
                        tabName = "Route";
                        break;
                    case "Price Approval Master":
                        importableFileName = "Price Approval";
                        tabName = "Approval";
                        break;
                    case "Price Master":
                        importableFileName = "Price Master";
                        tabName = "Price";
                        break;
                    case "Category Separation Master":
                        importableFileName = "Category Separation Master";
                        tabName = "Category";
                        break;
                    case "Primary Scheme Topup":
                        importableFileName = "Primary Scheme Topup";
                        tabName = "Primary Scheme Topup";
                        break;
                    case "Product Status":
                        importableFileName = "Product Status";
                        tabName = "Product Status";
                        break;
                    case "Scheme Master":
                        importableFileName = "SchemeMaster.xlsx";
                        // No tab name is needed here because the scheme branches below name each
                        // sheet after its source table.
                        break;

                    case "Exclusive Scheme Upload":
                        importableFileName = "ExclusiveSchemeUpload.xlsx";
                        break;
                    case "Additional Scheme Upload":
                        importableFileName = "AdditionalSchemeUpload.xlsx";
                        break;
                    case "MSL Master":
                        importableFileName = "MSLMasterSample";
                        break;
                    case "Distributor Upload":
                        importableFileName = "DistributorUploadSample.xlsx";
                        break;
                    case "Brand Master":
                        importableFileName = "Brand Master";
                        tabName = "Brand";
                        break;
                    default:
                        // Unlisted names leave both names empty; if the data layer still answers
                        // "ok", the generic branch below gets an empty sheet name and the download
                        // gets an empty file name.
                        importableFileName = "";
                        tabName = "";
                        break;
                }
                // The workbook is built only for an "ok" response; anything else falls through to
                // the 400 at the end.
                if (print.status == "ok")
                {
                    // The result must be a DataSet whose tables carry the names indexed below,
                    // because named lookups depend on the data layer having set those table names.
                    ds = print.result;
                    var workbook = new ClosedXML.Excel.XLWorkbook();
                    // These three scheme uploads share a four-sheet layout: Header, Sales, Channel
                    // and Discount.
                    if (importName == "Scheme Master"|| importName == "Exclusive Scheme Upload" || importName == "Additional Scheme Upload")
                    {
                       
                        workbook.Worksheets.Add(ds.Tables["Header"], "Header");
                        workbook.Worksheets.Add(ds.Tables["Sales"], "Sales");
                        workbook.Worksheets.Add(ds.Tables["Channel"], "Channel");
                        workbook.Worksheets.Add(ds.Tables["Discount"], "Discount");

                    }
                    else if (importName == "Distributor Upload")
                    {
                        workbook.Worksheets.Add(ds.Tables["Distributor"], "Distributor");
                        workbook.Worksheets.Add(ds.Tables["Product"], "Product");
                    }
                    else if (importName == "Product Master" && connectingUser.systemsettings.IsWelleroBreweryDMS != 1)
                    {
                        workbook.Worksheets.Add(ds.Tables["Master"], "Master");
                        workbook.Worksheets.Add(ds.Tables["MSS_Hierarchy"], "MSS_Hierarchy");
                        workbook.Worksheets.Add(ds.Tables["BusinessCategories"], "BusinessCategories");
                        workbook.Worksheets.Add(ds.Tables["Products"], "Products");
                        workbook.Worksheets.Add(ds.Tables["ProductSizeManual"], "ProductSizeManual");
                    }

                    else if (importName == "MSL Master")
                    {
                        workbook.Worksheets.Add(ds.Tables["Master"], "Master");
                        workbook.Worksheets.Add(ds.Tables["MSS_Hierarchy"], "MSS_Hierarchy");
                        workbook.Worksheets.Add(ds.Tables["BusinessCategories"], "BusinessCategories");
                        workbook.Worksheets.Add(ds.Tables["Products"], "Products");
                        workbook.Worksheets.Add(ds.Tables["ProductSizeManual"], "ProductSizeManual");
                    }
                    else
                    {
                        // Generic layout: the first table is exported under the tab name chosen by
                        // the switch.
                        var worksheet = workbook.Worksheets.Add(ds.Tables[0], tabName);
                        // A second sheet is added only for "Opening Stocks" with tabName2 set,
                        // which requires the DataSet to have a second table; a missing one throws
                        // and is caught below.
                        if (tabName2 != "" && importName == "Opening Stocks")
                        {

                            worksheet = workbook.Worksheets.Add(ds.Tables[1], tabName2);
                        }
                    }

                    var memoryStream = new MemoryStream();
                    workbook.SaveAs(memoryStream);
                    // Rewinds so the generated workbook is streamed from its start.
                    memoryStream.Position = 0;

                    // The download name is importableFileName exactly as the switch set it,
                    // extension or not.
                    return File(memoryStream, "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet", importableFileName);
                }
                // A non-ok data-layer response is returned whole as the 400 body.
                return new BadRequestObjectResult(print);

           

            }
            catch (Exception e)
            {
                // As in the stock-validation endpoint, exceptions come back as HTTP 200 with
                // status "error" and the exception message.
                return new OkObjectResult(new FunctionResponse { status = "error", result = e.Message });

            }
        }
    }
}
