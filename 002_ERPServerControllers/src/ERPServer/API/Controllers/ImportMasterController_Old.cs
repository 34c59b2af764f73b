/*
 * Exposes authorized HTTP endpoints that take master-data and transaction uploads, pass them to
 * ImportFileHelperDAL or ImportMasterDAL, and wrap the DAL result in an HTTP response. Most
 * actions first turn the request into a ConnectingUser through AppState and read that user's
 * company id, so the DAL works per company. File endpoints use the first multipart file. The
 * margin and scheme actions first write that file under wwwroot in the process's current
 * directory, then hand the saved path to a DAL reader. MasterImport, MasterImportErrorList and
 * MasterImportCorrection switch on the same import-name strings, so an upload, its error list and
 * its corrected resubmission are linked only by matching names.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ERPServer.DataAccess;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using ERPServer.Models;
using ERPServer.Options;
using ImsPosLibraryCore.BusinessModels;
using ImsPosLibraryCore.Models;

namespace ERPServer.API.Controllers
{
    /// <summary>
    /// There is no class-level route, so the URL of each endpoint comes entirely from the absolute
    /// "api/..." template on that action's own Route attribute.
    /// </summary>
    public class ImportMasterController_Old : ControllerBase
    {
        /// <summary>
        /// Runs the named imports in MasterImport, and serves the error-list and correction flows
        /// for the same import names.
        /// </summary>
        private readonly ImportFileHelperDAL _importFileHelperDAL;
        /// <summary>
        /// Handles the margin, scheme, product-image, warranty, transaction-file and
        /// requisition-voucher operations of the later actions.
        /// </summary>
        private readonly ImportMasterDAL _importMasterDAL;
        /// <summary>
        /// Resolves the caller from the Request. The actions read the caller's profile, system
        /// settings and master connection string from the result.
        /// </summary>
        private readonly AppState _appState;
        private readonly CommonDal _commonDal;
        /// <summary>
        /// Indented formatting for the success bodies that are turned into strings here before
        /// returning: bulk price change, transaction import and requisition voucher. Other
        /// responses use either the default JsonConvert settings or the MVC output formatter.
        /// </summary>
        private JsonSerializerSettings _serializerSettings;
        /// <summary>
        /// The services arrive through dependency injection. ASP.NET Core creates a controller per
        /// request, so these references and the serializer settings last only for one request.
        /// </summary>
        public ImportMasterController_Old(ImportFileHelperDAL importFileHelperDAL, AppState appState, ImportMasterDAL importMasterDAL, CommonDal commonDal)
        {
            _importFileHelperDAL = importFileHelperDAL;
            _appState = appState;
            _importMasterDAL = importMasterDAL;
            _commonDal = commonDal;
            _serializerSettings = new JsonSerializerSettings
            {
                Formatting = Newtonsoft.Json.Formatting.Indented
            };
        }

        /// <summary>
        /// Sends one uploaded file to the DAL routine that matches importName. importName is an
        /// exact, case-sensitive string from the URL, such as "Customer Master". Every form file's
        /// extension is checked, but only the first file is imported. Validation problems are
        /// thrown as plain exceptions and are not caught here, so they propagate into the ASP.NET
        /// Core pipeline. An importName with no case gives a 400 with an empty body. Most cases
        /// return the DAL result unchanged inside a 200.
        /// </summary>
        [HttpPost]
        [Route("api/masterImport/{importName}")]
        [Authorize]
        public async Task<IActionResult> MasterImport([FromRoute] string importName)
        {
            // COMPANYID from the caller's profile goes to most DAL calls below and scopes the
            // import to that company.
            ConnectingUser connectingUser = _appState.GetConnectingUser(Request);
            String COMPANYID = connectingUser.userProfile.CompanyInfo.COMPANYID;
            // Reading Request.Form makes ASP.NET Core parse the multipart body. A request that is
            // not form content therefore throws here, before any check below.
            var Files = Request.Form.Files;
            IFormFile file = null;
            // file stays null when the form holds no files. The emptiness check further down
            // throws before any case can pass that null on.
            if (Files.Any())
            {
                file = Request.Form.Files[0];
            }

            var filename = file?.FileName;
            string fileNameOnly = Path.GetFileNameWithoutExtension(filename);
            // documentFormat ends up as the extension of the last file in the loop, while file is
            // the first one. With the usual single upload the two describe the same file. Cases
            // such as Bulk Price Change and Product Status pass this value to the DAL.
            string documentFormat = string.Empty;
            foreach (var importfiles in Files)
            {
                documentFormat = Path.GetExtension(importfiles.FileName);
                // The extension is lowercased before comparison, so "Data.XLSX" and "stock.TXT"
                // pass and "data.xls" throws. One rejected file stops the whole request, even if
                // the first file is valid.
                if (documentFormat.ToLower() != ".csv" && documentFormat.ToLower() != ".xlsx" && documentFormat.ToLower() != ".txt")
                {
                    throw new Exception("Invalid File. File should be in csv format");
                }
            }

            // This check runs after the extension loop. With no files that loop does nothing, so
            // this is what stops an empty form.
            if (!Files.Any())
            {
                throw new Exception("Please select file");
            }

            switch (importName)
            {
                // Passes a format name without extension plus a folder name. Product Master below
                // uses the same format name with a different folder.
                case "Product Master Hierarchy":
                    var importFile = await _importFileHelperDAL.ItemMasterHierarchyLoadAndSaveCSV(file, "ITEM_IMPORT_FORMAT_NONGARMENT", "ItemMasterHierarchy", COMPANYID, connectingUser);
                    return new OkObjectResult(importFile);

                case "Customer Master":
                    string ErroreFolderName_Customer = "Customer";
                    // Customer and Supplier share CustomerLoadAndSaveCSV. The template name, the
                    // folder name and importName are the only arguments that differ. The same
                    // folder and template pairs are read back by MasterImportErrorList.
                    var importFile1 = await _importFileHelperDAL.CustomerLoadAndSaveCSV(file, "Customer.xlsx", ErroreFolderName_Customer, COMPANYID, connectingUser, importName);
                    return new OkObjectResult(importFile1);

                case "Supplier Master":
                    string ErroreFolderName_Supplier = "Supplier";
                    var importFile2 = await _importFileHelperDAL.CustomerLoadAndSaveCSV(file, "Supplier.xlsx", ErroreFolderName_Supplier, COMPANYID, connectingUser, importName);
                    return new OkObjectResult(importFile2);

                case "ExpiredDamaged":
                    string SourceFolder2 = "Expired";
                    // The folder argument here is "Expired", while the template name and
                    // importName carry the damaged/expired import.
                    var importFile3 = await _importFileHelperDAL.expiredDamagedUpload(file, "DamagedExpired.xlsx", SourceFolder2, COMPANYID, connectingUser, importName);
                    return new OkObjectResult(importFile3);

                case "Opening Stocks":
                    // Opening Stocks, Stock Update and MinQty & MaxQty Update each pass a .csv
                    // template name and a folder name without spaces. The error-list action reads
                    // the first and third back with the same strings.
                    var importFile4 = await _importFileHelperDAL.OpeningStockLoadAndSaveCSV(file, "OpeningStocks.csv", "OpeningStocks", COMPANYID, connectingUser);
                    return new OkObjectResult(importFile4);

                case "Stock Update":
                    var importFile5 = await _importFileHelperDAL.StockUpdateLoadAndSaveCSV(file, "StockUpdate.csv", "StockUpdate", COMPANYID, connectingUser);
                    return new OkObjectResult(importFile5);

                case "MinQty & MaxQty Update":
                    var importFile6 = await _importFileHelperDAL.MinMaxQtyLoadAndSaveCSV(file, "MinQty&MaxQty Update.csv", "MinQty&MaxQtyUpdate", COMPANYID, connectingUser);
                    return new OkObjectResult(importFile6);

                case "State Master":
                    var importFile7 = await _importFileHelperDAL.StateMasterLoadAndSaveCSV(file, "State Master.csv", "State Master", COMPANYID, connectingUser);
                    return new OkObjectResult(importFile7);

                case "Item Master For DMS":
                    // The result variable is named items, but it is returned as-is like every
                    // other case.
                    var items = await _importFileHelperDAL.ItemMasterDMSLoadAndSaveCSV(file, "Item Master.csv", "Item Master", COMPANYID, connectingUser);
                    return new OkObjectResult(items);
                // Three scheme upload names fall through to one handler. importName is the only
                // argument that differs among them, so the DAL receives which of the three was
                // chosen.
                case "Additional Scheme Upload":
                case "Scheme Master":
                case "Exclusive Scheme Upload":
                    string SchemeMasterInputFileName = "SchemeMaster.xlsx";
                    var scheme = await _importFileHelperDAL.SchemeMasterLoadAndSaveCSV(file, SchemeMasterInputFileName, "Scheme Master", COMPANYID, connectingUser, importName);
                    return new OkObjectResult(scheme);

                case "Scheme Brand Detail":

                    // The five scheme-detail cases below each use their own DAL routine, with a
                    // .csv template name and a matching folder name.
                    var schm_bd = await _importFileHelperDAL.SchemeBrandDetailLoadAndSaveCSV(file, "SchemeBrandDetail.csv", "SchemeBrandDetail", COMPANYID, connectingUser);
                    return new OkObjectResult(schm_bd);

                case "Scheme Area Detail":
                    var schm_ad = await _importFileHelperDAL.SchemeAreaDetailLoadAndSaveCSV(file, "SchemeAreaDetail.csv", "SchemeAreaDetail", COMPANYID, connectingUser);
                    return new OkObjectResult(schm_ad);

                case "Scheme Discount Range":
                    var schm_dr = await _importFileHelperDAL.SchemeDiscountRangeLoadAndSaveCSV(file, "SchemeDiscountRange.csv", "SchemeDiscountRange", COMPANYID, connectingUser);
                    return new OkObjectResult(schm_dr);

                case "Scheme Channel Exclusion":
                    var schm_ce = await _importFileHelperDAL.SchemeChannelExclusionLoadAndSaveCSV(file, "SchemeChannelExclusion.csv", "SchemeChannelExclusion", COMPANYID, connectingUser);
                    return new OkObjectResult(schm_ce);

                case "Scheme SubType Exclusion":
                    var schm_sc = await _importFileHelperDAL.SchemeSubTypeExclusionLoadAndSaveCSV(file, "SchemeSubTypeExclusion.csv", "SchemeSubTypeExclusion", COMPANYID, connectingUser);
                    return new OkObjectResult(schm_sc);

                case "Scheme Retailer Detail":
                    var schm_rd = await _importFileHelperDAL.SchemeRetailerDetailsLoadAndSaveCSV(file, "SchemeRetailerDetail.csv", "SchemeRetailerDetail", COMPANYID, connectingUser);
                    return new OkObjectResult(schm_rd);

                case "Product Master":
                    var importFile8 = await _importFileHelperDAL.ItemMasterLoadAndSaveCSV(file, "ITEM_IMPORT_FORMAT_NONGARMENT", "ItemMaster", COMPANYID, connectingUser);
                    return new OkObjectResult(importFile8);

                case "Customer profile":
                    string ErroreFolderName_CustomerProfile = "Customer profile";
                    var importFile9 = await _importFileHelperDAL.CustomerProfileLoadAndSaveCSV(file, "CustomerProfile.xlsx", ErroreFolderName_CustomerProfile, COMPANYID, connectingUser, importName);
                    return new OkObjectResult(importFile9);

                // Unlike most cases, this one checks the DAL status. "ok" gives a 200 whose body
                // is the whole response as indented JSON text. Any other status gives a 400
                // carrying only the serialized result field.
                case "Bulk Price Change Master":
                    FunctionResponse importFile10 = await _importFileHelperDAL.BulkPriceChangeLoadAndSaveCSV(connectingUser, file, documentFormat);
                    if (importFile10.status == "ok")
                    {
                        string responce = JsonConvert.SerializeObject(importFile10, _serializerSettings);
                        return new OkObjectResult(responce);
                    }

                    return new BadRequestObjectResult(JsonConvert.SerializeObject(importFile10.result));

                case "Stockist Master":
                    string Raw = "wwwroot";
                    // The Stockist cases pass "wwwroot" as the folder argument, where most other
                    // cases pass a feature name, and they also forward importName.
                    var importFile11 = await _importFileHelperDAL.StocklistLoadAndSaveCSV(file, "Stockist.xlsx", Raw, COMPANYID, connectingUser, importName);
                    return new OkObjectResult(importFile11);

                case "Stockist Address":
                    string Raw1 = "wwwroot";
                    var importFile12 = await _importFileHelperDAL.StockistAdressLoadAndSaveCSV(file, "StockistAddress.xlsx", Raw1, COMPANYID, connectingUser, importName);
                    return new OkObjectResult(importFile12);

                case "Stockist LST":
                    string Raw2 = "wwwroot";
                    var importFile13 = await _importFileHelperDAL.StockistLSTLoadAndSaveCSV(file, "StockistLST.xlsx", Raw2, COMPANYID, connectingUser, importName);
                    return new OkObjectResult(importFile13);

                // Chooses a DAL routine by a system-settings flag of the connecting user. Value 1
                // calls a routine without importName. Any other value, including 0, calls the
                // general routine with the "OutletMaster" folder and importName.
                case "Outlet Master":
                    if (connectingUser.systemsettings.IsWelleroBreweryDMS == 1)
                    {
                        var importFile14 = await _importFileHelperDAL.OultetLoadAndSaveforWellero(file, "OutletMaster.xlsx", "OutletMaster", COMPANYID, connectingUser);
                        return new OkObjectResult(importFile14);
                    }
                    else
                    {
                        string SourceFolder_OutletMaster = "OutletMaster";
                        var importFile14 = await _importFileHelperDAL.OutletMasterLoadAndSaveCSV(file, "OutletMaster.xlsx", SourceFolder_OutletMaster, COMPANYID, connectingUser, importName);
                        return new OkObjectResult(importFile14);
                    }
                case "TI Save Master":
                    string Source_OutletMaster = "wwwroot";
                    // Reuses the "OutletMaster.xlsx" template name with the "wwwroot" folder, but
                    // calls the transaction-master routine.
                    var importFile15 = await _importFileHelperDAL.TransactionMasterLoadAndSaveCSV(file, "OutletMaster.xlsx", Source_OutletMaster, COMPANYID, connectingUser, importName);
                    return new OkObjectResult(importFile15);
                case "Sales Disst Master":
                    string Disstrb = "wwwroot";
                    var importFile16 = await _importFileHelperDAL.SalesDisstLoadAndSaveCSV(file, "SalesDisstMaster.xlsx", Disstrb, COMPANYID, connectingUser, importName);
                    return new OkObjectResult(importFile16);
                case "Sales Group Master":
                    string sg = "wwwroot";
                    var importFile17 = await _importFileHelperDAL.SalesGroupLoadAndSaveCSV(file, "SalesGroupMaster.xlsx", sg, COMPANYID, connectingUser, importName);
                    return new OkObjectResult(importFile17);
                case "Sales Office Master":
                    string so = "wwwroot";
                    var importFile18 = await _importFileHelperDAL.SalesOfficeLoadAndSaveCSV(file, "SalesOfficeMaster.xlsx", so, COMPANYID, connectingUser, importName);
                    return new OkObjectResult(importFile18);
                // Four master names share BrandMasterLoadAndSaveCSV, with importName passed as the
                // folder argument.
                case "Category Master":
                case "Variant Master":
                case "Brand Master":
                case "Sub Category Master":
                    // The current DateTime.Now.Ticks value is appended to importName to make the
                    // target name. For example, "Brand Master" with ticks 1234 gives "Brand
                    // Master1234". Uploads made at different moments therefore get different
                    // names.
                    long currentTimeValue = DateTime.Now.Ticks;
                    string BrandtargetFileName = importName + currentTimeValue.ToString();
                    var importFile21 = await _importFileHelperDAL.BrandMasterLoadAndSaveCSV(file, BrandtargetFileName, importName, COMPANYID, connectingUser);
                    return new OkObjectResult(importFile21);

                // These cases receive the uploaded extension, not template and folder names, so
                // the DAL gets the file format directly.
                case "Product Status":
                    var importFile22 = await _importFileHelperDAL.ProductStatusUploadCSV(file, connectingUser, documentFormat);
                    return new OkObjectResult(importFile22);

                case "Primary Scheme":
                    var importFile23 = await _importFileHelperDAL.PrimarySchemeUploadCSV(file, connectingUser, documentFormat);
                    return new OkObjectResult(importFile23);

                case "Achievement Master":
                    var importFile24 = await _importFileHelperDAL.AchievementMasterUploadCSV(file, connectingUser, documentFormat);
                    return new OkObjectResult(importFile24);

                case "Budget TopUp":
                     // The two budget top-up cases pass .xlsx template names and folder names that
                     // match the import name.
                     var budgettopup = await _importFileHelperDAL.BudgetUpLoadAndSaveExcel(file, "Budget Upload.xlsx", "Budget Upload", COMPANYID, connectingUser);
                    return new OkObjectResult(budgettopup);

                case "Primary Scheme Topup":
                    var primaryBudget = await _importFileHelperDAL.PrimaryBudgetUpLoadAndSaveExcel(file, "Primary Scheme Topup.xlsx", "Primary Scheme Topup", COMPANYID, connectingUser);
                    return new OkObjectResult(primaryBudget);
                case "Category Separation Master":
                    var CategorySeparation = await _importFileHelperDAL.CategorySeparationLoadAndSaveExcel(file, connectingUser,documentFormat);
                    return new OkObjectResult(CategorySeparation);
                case "Brand_Size_Manual":
                    var Brand_size_manual = await _importFileHelperDAL.Brand_size_manualLoadAndSaveExcel(file, connectingUser, documentFormat);
                    return new OkObjectResult(Brand_size_manual);

                // Follows the same flag split as Outlet Master. Here both branches receive the
                // same template and folder names, and only the DAL routine differs.
                case "Sales Hierarchy Master":
                    if(connectingUser.systemsettings.IsWelleroBreweryDMS == 1)
                    {
                        var Sales = await _importFileHelperDAL.SalesHierarchyforWellero(file, "Sales Hierarchy Master.xlsx", "Sales Hierarchy Master", COMPANYID, connectingUser);
                        return new OkObjectResult(Sales);
                    }
                    else
                    {
                        var Sales = await _importFileHelperDAL.SalesHierarchyAndSaveExcel(file, "Sales Hierarchy Master.xlsx", "Sales Hierarchy Master", COMPANYID, connectingUser);
                        return new OkObjectResult(Sales);
                    }
                case "Display Master":
                    var Display = await _importFileHelperDAL.DisplayMasterLoadAndSaveExcel(file, "Display Master.xlsx", "Display Master", COMPANYID, connectingUser);
                    return new OkObjectResult(Display);
                    
                case "Design Master":
                    var Design = await _importFileHelperDAL.DesignMasterLoadAndSaveExcel(file, "Design Master.xlsx", "Design Master", COMPANYID, connectingUser);
                    return new OkObjectResult(Design);

                case "Outlet Classification":
                    var Outlet_class = await _importFileHelperDAL.OutletClassificationLoadAndSaveExcel(file, "Outlet Classification.xlsx", "Outlet Classification", COMPANYID, connectingUser);
                    return new OkObjectResult(Outlet_class);

                case "Incentive Master":
                    var Incentive = await _importFileHelperDAL.IncentiveAndSaveExcel(file, "Incentive Master.xlsx", "Incentive Master", COMPANYID, connectingUser);
                    return new OkObjectResult(Incentive);

                case "TOT Discount":
                    var Tot = await _importFileHelperDAL.ToTDiscountAndSaveExcel(file, "TOT Discount.xlsx", "TOT Discount", COMPANYID, connectingUser);
                    return new OkObjectResult(Tot);

                // The import is named "Route Schedule", but the template and folder names passed
                // are "Route Master".
                case "Route Schedule":
                    var Route = await _importFileHelperDAL.RouteScheduleAndSaveExcel(file, "Route Master.xlsx", "Route Master", COMPANYID, connectingUser);
                    return new OkObjectResult(Route);
                case "Price Approval Master":
                    var importFile20 = await _importFileHelperDAL.PriceApprovalsLoadAndSaveCSV(file, "PriceApproval.xlsx", "PriceApproval", COMPANYID, connectingUser);
                    return new OkObjectResult(importFile20);
                case "Price Master":
                    var Price = await _importFileHelperDAL.PriceMasterSaveExcel(file, "PriceMaster.xlsx", "Price Master", COMPANYID, connectingUser);
                    return new OkObjectResult(Price);

                case "Importer Purchase":
                    // The template name is built from importName, giving "Importer Purchase.xlsx".
                    // No separate folder argument is passed, and importName follows the company
                    // and user.
                    var Importer_Purchase = await _importFileHelperDAL.ImporterPurchaseLoadAndSave(file, importName + ".xlsx", COMPANYID, connectingUser, importName);
                    return new OkObjectResult(Importer_Purchase);
                case "BulkHSCode":
                    var bulkhscode = await _importFileHelperDAL.BulkHSCodeEdit(file, "Product Edit.xlsx", "Product Edit", COMPANYID, connectingUser);
                    return new OkObjectResult(bulkhscode);
                case "Multiple Importer":
                    var multipleImporter = await _importFileHelperDAL.MultipleImporter(file, "Multiple Importer.xlsx", "Multiple Importer", COMPANYID, connectingUser);
                    return new OkObjectResult(multipleImporter);
                case "Customer Upload":
                    var customerupload = await _importFileHelperDAL.CustomerUpload(file, "customer.xlsx", "customer", COMPANYID, connectingUser);
                    return new OkObjectResult(customerupload);
                case "MSL Master":
                    var mslupload = await _importFileHelperDAL.MSSLoadAndSaveCSV(file, "MSS Upload.xlsx", "MSS Upload", COMPANYID, connectingUser);
                    return new OkObjectResult(mslupload);
                case "Incentive Metrics Master":
                    var iMetrics = await _importFileHelperDAL.IncentiveMetricsLoadAndSave(file, "Incentive Metrics.xlsx", "Incentive Netrics", COMPANYID, connectingUser);
                    return new OkObjectResult(iMetrics);

                // Unknown names, and known names with different spacing or case, land here as a
                // 400 with no body.
                default:
                return BadRequest();
            }
        }

        /// <summary>
        /// JSON counterpart of MasterImport. The route's importName and the raw body go straight to
        /// one DAL routine, which interprets both. The reply is a 200 with the DAL result whatever
        /// status it holds, and exceptions are not caught here.
        /// </summary>
        [HttpPost]
        [Route("api/masterImportJson/{importName}")]
        [Authorize]
        public async Task<IActionResult> masterImportJson([FromRoute] string importName, [FromBody] object param)
        {
            ConnectingUser connectingUser = _appState.GetConnectingUser(Request);
   
            FunctionResponse importFile4 = await _importFileHelperDAL.ProductMasterDataSapFromJsonDbInsert(connectingUser, importName, param);
            return new OkObjectResult(importFile4);
        }

        /// <summary>
        /// Returns the stored errors of an earlier upload. Each folder and file pair mirrors the
        /// names MasterImport passed for the same importName, except that Product Master adds
        /// ".xlsx" to the format name, so a rename belongs on both sides. The DAL calls are not
        /// awaited, so the method finishes synchronously even though it is async.
        /// </summary>
        [HttpGet]
        [Route("api/masterImportErrorList/{importName}")]
        [Authorize]
        public async Task<IActionResult> MasterImportErrorList([FromRoute] string importName)
        {
            ConnectingUser connectingUser = _appState.GetConnectingUser(Request);
            // The company id scopes which stored error list is read.
            string COMPANYID = connectingUser.userProfile.CompanyInfo.COMPANYID;
            switch (importName)
            {
                case "Customer Master":
                    // Names uploaded with .xlsx templates are read through GetErrorListInExcel.
                    var importFile = _importFileHelperDAL.GetErrorListInExcel(COMPANYID, "Customer", "Customer.xlsx");
                    return new OkObjectResult(importFile);

                case "Supplier Master":
                    var importFile2 = _importFileHelperDAL.GetErrorListInExcel(COMPANYID, "Supplier", "Supplier.xlsx");
                    return new OkObjectResult(importFile2);

                case "Opening Stocks":
                    // Opening Stocks, MinQty & MaxQty Update and State Master were uploaded with
                    // .csv template names and are read back through the CSV variant.
                    var importFile3 = _importFileHelperDAL.GetErrorListInCsv(COMPANYID, "OpeningStocks", "OpeningStocks.csv");
                    return new OkObjectResult(importFile3);

                case "MinQty & MaxQty Update":
                    var importFile4 = _importFileHelperDAL.GetErrorListInCsv(COMPANYID, "MinQty&MaxQtyUpdate", "MinQty&MaxQty Update.csv");
                    return new OkObjectResult(importFile4);

                case "State Master":
                    var importFile5 = _importFileHelperDAL.GetErrorListInCsv(COMPANYID, "State Master", "State Master.csv");
                    return new OkObjectResult(importFile5);

                case "Product Master":
                    var importFile6 = _importFileHelperDAL.GetErrorListInExcel(COMPANYID, "ItemMaster", "ITEM_IMPORT_FORMAT_NONGARMENT.xlsx");
                    return new OkObjectResult(importFile6);

                case "Outlet Master":
                    var importFile7 = _importFileHelperDAL.GetErrorListInExcel(COMPANYID, "OutletMaster", "OutletMaster.xlsx");
                    return new OkObjectResult(importFile7);

                case "Price Master":
                    var importFile8 = _importFileHelperDAL.GetErrorListInExcel(COMPANYID, "Price Master", "PriceMaster.xlsx");
                    return new OkObjectResult(importFile8);

                case "Price Approval Master":
                    var importFile9 = _importFileHelperDAL.GetErrorListInExcel(COMPANYID, "PriceApproval", "PriceApproval.xlsx");
                    return new OkObjectResult(importFile9);

                case "Sales Hierarchy Master":
                    var importFile10 = _importFileHelperDAL.GetErrorListInExcel(COMPANYID, "Sales Hierarchy Master", "Sales Hierarchy Master.xlsx");
                    return new OkObjectResult(importFile10);

                default:
                    // Import names with no stored error list here, such as Stock Update or the
                    // scheme uploads, get a 400 with no body.
                    return BadRequest();
            }
        }

        /// <summary>
        /// Accepts corrected rows as a JSON body and re-runs the import for five names. Other names
        /// give a 400, including some that MasterImportErrorList serves, such as Product Master and
        /// Outlet Master.
        /// </summary>
        [HttpPost]
        [Authorize]
        [Route("api/masterImportCorrection/{importName}")]
        public async Task<IActionResult> MasterImportCorrection([FromRoute] string importName, [FromBody] object CorrectedList)
        {

            ConnectingUser connectingUser = _appState.GetConnectingUser(Request);
            String COMPANYID = connectingUser.userProfile.CompanyInfo.COMPANYID;
            switch (importName)
            {
                case "Customer Master":
                    // ToString on the bound body yields its JSON text, which the DAL receives as a
                    // string along with template and folder names.
                    var importFile = await _importFileHelperDAL.CustomerLoadJSONAndSaveCSV(CorrectedList.ToString(), "Customer.csv", "Customer", COMPANYID, connectingUser);
                    return new OkObjectResult(importFile);

                case "Supplier Master":
                    var importFile2 = await _importFileHelperDAL.SupplierLoadJSONAndSaveCSV(CorrectedList.ToString(), "Customer.csv", "Customer", COMPANYID, connectingUser);
                    return new OkObjectResult(importFile2);

                case "Opening Stocks":
                    var importFile3 = await _importFileHelperDAL.OpeningStockLoadJSONAndSaveCSV(CorrectedList.ToString(), "Opening Stocks.csv", "Opening Stocks", COMPANYID, connectingUser);
                    return new OkObjectResult(importFile3);

                case "MinQty & MaxQty Update":
                    var importFile4 = await _importFileHelperDAL.MinMaxQtyLoadJSONAndSaveCSV(CorrectedList.ToString(), "Opening Stocks.csv", "Opening Stocks", COMPANYID, connectingUser);
                    return new OkObjectResult(importFile4);

                case "State Master":
                    var importFile5 = await _importFileHelperDAL.StateMasterLoadJSONAndSaveCSV(CorrectedList.ToString(), "Opening Stocks.csv", "Opening Stocks", COMPANYID, connectingUser);
                    return new OkObjectResult(importFile5);

                default:
                    return BadRequest();
            }
        }

        [HttpPost]
        [Authorize]
        [Route("api/insertMargins")]
        public async Task<IActionResult> insertMargins()
        {

            ConnectingUser connectingUser = _appState.GetConnectingUser(Request);
            var Files = Request.Form.Files;
            IFormFile file = null;
            if (Files.Any())
            {
                file = Request.Form.Files[0];
            }

            // A missing or zero-length file gets a 200 plain-text message through Content, not an
            // error status code.
            if (file == null || file.Length == 0)
            {
                return Content("file not selected");
            }
            //for storing file in a folder
            var currentDir = Directory.GetCurrentDirectory();
            // The folder is resolved from Directory.GetCurrentDirectory, so where the file lands
            // depends on the working directory the host was started in.
            string folderPath = Path.Combine(currentDir, "wwwroot", "Margins");
            // CreateDirectory also creates any missing parent, so a deployment without a wwwroot
            // folder still gets Margins created.
            if (!Directory.Exists(folderPath))
            {
                Directory.CreateDirectory(folderPath);
            }
            // Path.GetFileName keeps only the last segment of the client-supplied name, so
            // "a/m.xlsx" is stored as "m.xlsx" inside the folder.
            var path2 = Path.Combine(folderPath, Path.GetFileName(file.FileName));
            // FileMode.Create replaces an existing file of the same name, so a later upload with
            // the same name overwrites the earlier one. The using block closes the stream before
            // the read below, so ReadExcelFormat sees the fully written file.
            using (var stream = new FileStream(path2, FileMode.Create))
            {
                await file.CopyToAsync(stream);
            }

            //to let have all validated data to insert
            var MarginBusinessInstance = _importMasterDAL.ReadExcelFormat(path2, file);
            // Insert receives the parsed rows, the user and the saved path. Parsing happens before
            // this call, so a file ReadExcelFormat cannot read throws before anything is inserted.
            var result = await _importMasterDAL.InsertProductMargin(MarginBusinessInstance, connectingUser, path2);

            return new OkObjectResult(new
            {
                status = "ok",
                message = result,
            });

        }

        /// <summary>
        /// Follows the same save-then-parse sequence as insertMargins into the same Margins folder,
        /// then updates rather than inserts. The path is not passed on here. The reply is again
        /// always status "ok" with the DAL result as message.
        /// </summary>
        [HttpPost]
        [Authorize]
        [Route("api/UpdateMargins")]
        public async Task<IActionResult> UpdateMargins()
        {

            ConnectingUser connectingUser = _appState.GetConnectingUser(Request);
            var Files = Request.Form.Files;
            IFormFile file = null;
            if (Files.Any())
            {
                file = Request.Form.Files[0];
            }

            if (file == null || file.Length == 0)
            {
                return Content("file not selected");
            }

            //for storing file in a folder
            var currentDir = Directory.GetCurrentDirectory();
            string folderPath = Path.Combine(currentDir, "wwwroot", "Margins");
            if (!Directory.Exists(folderPath))
            {
                Directory.CreateDirectory(folderPath);
            }
            var path2 = Path.Combine(folderPath, Path.GetFileName(file.FileName));
            using (var stream = new FileStream(path2, FileMode.Create))
            {
                await file.CopyToAsync(stream);
            }

            //to let have all validated data to insert
            var MarginBusinessInstance = _importMasterDAL.ReadExcelFormat(path2, file);
            // Only the parsed rows and the user reach UpdateProductMargin. Which rows change
            // depends entirely on what ReadExcelFormat produced from the saved file.
            var result = await _importMasterDAL.UpdateProductMargin(MarginBusinessInstance, connectingUser);

            return new OkObjectResult(new
            {
                status = "ok",
                message = result,
            });

        }

        /// <summary>
        /// Saves into wwwroot/schemes rather than Margins. All parsing and processing happens in
        /// ReadSchemesExcelFormat, which gets the path, the user and the original IFormFile. Its
        /// result is returned as the 200 body without the status/message wrapper the margin actions
        /// add.
        /// </summary>
        [HttpPost]
        [Authorize]
        [Route("api/InsertPrimarySecondarySchemes")]
        public async Task<IActionResult> InsertPrimarySecondarySchemes()
        {
            ConnectingUser connectingUser = _appState.GetConnectingUser(Request);
            var Files = Request.Form.Files;
            IFormFile file = null;
            if (Files.Any())
            {
                file = Request.Form.Files[0];
            }

            if (file == null || file.Length == 0)
            {
                return Content("file not selected");
            }
            //for storing file in a folder
            var currentDir = Directory.GetCurrentDirectory();
            string folderPath = Path.Combine(currentDir, "wwwroot", "schemes");
            if (!Directory.Exists(folderPath))
            {
                Directory.CreateDirectory(folderPath);
            }
            var path2 = Path.Combine(folderPath, Path.GetFileName(file.FileName));
            using (var stream = new FileStream(path2, FileMode.Create))
            {
                await file.CopyToAsync(stream);
            }

            var result = await  _importMasterDAL.ReadSchemesExcelFormat(path2, connectingUser, file);
            return new OkObjectResult(result);

        }

        /// <summary>
        /// Saves into the Margins folder, not schemes. A scheme file here and a margin upload with
        /// the same file name therefore overwrite each other. ReadSchemeExcelFormat (singular) gets
        /// only the path and the user, and the reply is always status "ok" with its result as
        /// message.
        /// </summary>
        [HttpPost]
        [Authorize]
        [Route("api/UpdatePrimarySecondarySchemes")]
        public async Task<IActionResult> UpdatePrimarySecondarySchemes()
        {
            ConnectingUser connectingUser = _appState.GetConnectingUser(Request);
            var Files = Request.Form.Files;
            IFormFile file = null;
            if (Files.Any())
            {
                file = Request.Form.Files[0];
            }

            if (file == null || file.Length == 0)
            {
                return Content("file not selected");
            }
            //for storing file in a folder
            var currentDir = Directory.GetCurrentDirectory();
            string folderPath = Path.Combine(currentDir, "wwwroot", "Margins");
            if (!Directory.Exists(folderPath))
            {
                Directory.CreateDirectory(folderPath);
            }
            var path2 = Path.Combine(folderPath, Path.GetFileName(file.FileName));
            using (var stream = new FileStream(path2, FileMode.Create))
            {
                await file.CopyToAsync(stream);
            }

            var result = await _importMasterDAL.ReadSchemeExcelFormat(path2, connectingUser);          

            return new OkObjectResult(new
            {
                status = "ok",
                message = result,
            });

        }

        /// <summary>
        /// Binds a form carrying both a file and a data string holding JSON. The file is saved like
        /// the margin uploads, and the DAL then parses it, filtered by the company and state lists
        /// taken from data. Any exception in the body, from saving to parsing, becomes a 400 with
        /// the exception message.
        /// </summary>
        [HttpPost]
        [Authorize]
        [Route("api/saveSchemeFromExcelNew")]
        public async Task<IActionResult> saveSchemeFromExcelNew([FromForm] formFileWithData std)
        {
            try
            {
                ConnectingUser connectingUser = _appState.GetConnectingUser(Request);
                // Only the single file property of the form model is used here, unlike the actions
                // that read Request.Form.Files.
                var file = std.file;
                if (file == null || file.Length == 0)
                {
                    return Content("file not selected");
                }


                //for storing file in a folder
                var currentDir = Directory.GetCurrentDirectory();
                string folderPath = Path.Combine(currentDir, "wwwroot", "Margins");
                if (!Directory.Exists(folderPath))
                {
                    Directory.CreateDirectory(folderPath);
                }
                var path = Path.Combine(folderPath, Path.GetFileName(file.FileName));
                using (var stream = new FileStream(path, FileMode.Create))
                {
                    await file.CopyToAsync(stream);
                }



                // data is parsed dynamically, then selectedsapList and selectedStateList are
                // serialized back to JSON and deserialized into typed lists. This round trip turns
                // the dynamic tokens into List<mainCompanyModel> and List<string>. A property
                // missing from data becomes a null token, which round-trips to a null list.
                var modificatedData = JsonConvert.DeserializeObject<dynamic>(std.data);
                FunctionResponse result = _importMasterDAL.ConvertFileToList(path, JsonConvert.DeserializeObject<List<mainCompanyModel>>(JsonConvert.SerializeObject(modificatedData.selectedsapList)), JsonConvert.DeserializeObject<List<string>>(JsonConvert.SerializeObject(modificatedData.selectedStateList)), connectingUser);

                // Only status "ok" gives a 200 with the full response. Any other status returns
                // just the DAL message as a 400.
                if (result.status == "ok")
                {
                    return new OkObjectResult(result);
                }
                return new BadRequestObjectResult(result.message);
            }
            catch (Exception ex)
            {
                return new BadRequestObjectResult(ex.Message);
            }
        }

        /// <summary>
        /// Takes manually entered schemes as JSON and inserts the party, area and product scheme
        /// lists in one DAL call. A body whose schemeList is null throws in the loop, and the
        /// exception is returned as a 400 with its message.
        /// </summary>
        [HttpPost]
        [Authorize]
        [Route("api/saveSchemeManualNew")]
        public async Task<IActionResult> saveSchemeManualNew([FromBody] manualSchemeClass schemes)
        {
            try
            {
                ConnectingUser connectingUser = _appState.GetConnectingUser(Request);
                // Each discount is divided by 100 in place on the objects passed on, so a value
                // entered as 15 reaches the DAL as 15/100. Running this loop twice on the same
                // objects would scale by 100 again.
                foreach (var item in schemes.schemeList)
                {
                    item.PRIMARYDISCOUNT = item.PRIMARYDISCOUNT / 100;
                    item.SECONDARYDISCOUNT = item.SECONDARYDISCOUNT / 100;
                    item.LIQUIDATIONDISCOUNT = item.LIQUIDATIONDISCOUNT / 100;
                }
                // Uses the caller's master database connection string rather than the company id.
                // The call is synchronous despite the async signature.
                var result = _importMasterDAL.insertProductScheme(schemes.partySchemeList, schemes.areaSchemeList, schemes.schemeList, connectingUser.MasterDBConnectionString);
                if (result.status == "ok")
                {
                    return new OkObjectResult(result);
                }
                return new BadRequestObjectResult(result.message);
            }

            catch (Exception ex)
            {
                return new BadRequestObjectResult(ex.Message);
            }
        }

        /// <summary>
        /// Copies the first uploaded file into "ProductImage" through CopyFile, under its
        /// client-supplied name. Unlike the other actions, it does not look up the connecting user.
        /// </summary>
        [HttpPost]
        [Authorize]
        [Route("api/uploadFileMasterAnonymous")]
        public async Task<IActionResult> uploadfileAnonymous()
        {
            var Files = Request.Form.Files;
            IFormFile file = null;
            if (Files.Any())
            {
                file = Request.Form.Files[0];
            }

            var filename = file.FileName;
            string fileNameOnly = Path.GetFileNameWithoutExtension(filename);

            var result = await _importMasterDAL.CopyFile(file, "ProductImage", filename);
            // Both "ok" and "errorValidation" return a 200 with the whole response as JSON text,
            // so clients must read the status inside the body. Any other status gives a 400
            // containing only the serialized result field.
            if (result.status == "ok")
            {
                string FunctionResponse = JsonConvert.SerializeObject(result);
                return new OkObjectResult(FunctionResponse);
            }
            else if (result.status == "errorValidation")
            {
                string FunctionResponse = JsonConvert.SerializeObject(result);
                return new OkObjectResult(FunctionResponse);
            }
            return new BadRequestObjectResult(JsonConvert.SerializeObject(result.result));
        }

        /// <summary>
        /// Sends a JSON body wrapped in FunctionRequest to insertWarrantyInfo. "ok" returns the
        /// response object for the MVC formatter to serialize. Other statuses return a 400 with the
        /// serialized result, and exceptions a 400 with the message.
        /// </summary>
        [HttpPost]
        [Authorize]
        [Route("api/uploadWarrantyImg")]
        public async Task<IActionResult> uploadWarrantyImg([FromBody] FunctionRequest<warrantyInfoImg> warrantyInfo)
        {
            try
            {
                ConnectingUser connectingUser = _appState.GetConnectingUser(Request);
                var result = await _importMasterDAL.insertWarrantyInfo(warrantyInfo, connectingUser);
                if (result.status == "ok")
                {
                    string FunctionResponse = JsonConvert.SerializeObject(result);
                    return new OkObjectResult(result);
                }
                return new BadRequestObjectResult(JsonConvert.SerializeObject(result.result));
            }
            catch (Exception ex)
            {
                return new BadRequestObjectResult(ex.Message);
            }
        }

        /// <summary>
        /// Runs the same checks as MasterImport but accepts only .csv and .xlsx. It also catches
        /// every exception, so a bad extension or an empty form comes back as a 400 whose body is
        /// the message as a JSON string. Files[0], the route prefix and the last checked file's
        /// extension go to the DAL.
        /// </summary>
        [Authorize]
        [HttpPost]
        [Route("api/importFileForTransaction/{prefix}")]
        public async Task<IActionResult> importFileForTransaction([FromRoute] string prefix)
        {
            try
            {
                ConnectingUser connectingUser = _appState.GetConnectingUser(Request);
                var Files = Request.Form.Files;
                string documentFormat = string.Empty;
                foreach (var importfiles in Files)
                {
                    documentFormat = Path.GetExtension(importfiles.FileName);
                    if (documentFormat.ToLower() != ".csv" && documentFormat.ToLower() != ".xlsx")
                    {
                        throw new Exception("Invalid File. File should be in csv format");
                    }
                }

                // The extension loop does nothing on an empty form, so this throw is what rejects
                // it, and the catch below turns it into a 400.
                if (!Files.Any())
                {
                    throw new Exception("Please select file");
                }

                FunctionResponse importFile = await _importMasterDAL.ProcessImportFileForTransaction(connectingUser, Files[0], prefix, documentFormat);
                // "ok" gives a 200 with indented JSON text of the whole response. Any other status
                // gives a 400 with only the serialized result field.
                if (importFile.status == "ok")
                {
                    string responce = JsonConvert.SerializeObject(importFile, _serializerSettings);
                    return new OkObjectResult(responce);
                }

                return new BadRequestObjectResult(JsonConvert.SerializeObject(importFile.result));
            }
            catch (Exception ex)
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(ex.Message));
            }
        }

        /// <summary>
        /// The body binds to dynamic, and a null body is rejected before the DAL call. Because
        /// VoucherObj is dynamic, the DAL call and fetchDataWithReq are bound at run time. A
        /// binding mismatch therefore appears as a runtime exception, which the catch turns into a
        /// 400 with the message serialized as JSON.
        /// </summary>
        [HttpPost]
        [Route("api/getRequisitionVoucher")]
        [Authorize]
        public async Task<IActionResult> getRequisitionVoucher([FromBody] dynamic VoucherObj)
        {
            try
            {
                var connectingUser = _appState.GetConnectingUser(Request);
                var voucherList = new FunctionResponse { status = "error", result = "invalid mode" };
                if(VoucherObj == null)
                {
                    return new BadRequestObjectResult(JsonConvert.SerializeObject("Invalid voucher"));
                }

                var fetchDataWithReq = await _importMasterDAL.getRequisitionVoucherAsync(connectingUser, VoucherObj);

                // Success returns the whole response as indented JSON text in a 200. Anything else
                // returns only the serialized result field in a 400.
                if (fetchDataWithReq.status == "ok")
                {
                    string FunctionResponse = JsonConvert.SerializeObject(fetchDataWithReq, _serializerSettings);
                    return new OkObjectResult(FunctionResponse);
                }
                return new BadRequestObjectResult(JsonConvert.SerializeObject(fetchDataWithReq.result));

            }
            catch (Exception ex)
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(ex.Message));
            }
        }

    }
}
