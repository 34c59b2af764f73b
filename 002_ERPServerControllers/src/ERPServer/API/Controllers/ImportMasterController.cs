/*
 * Exposes authorized HTTP endpoints that receive uploaded spreadsheet or text files, JSON bodies
 * and multipart form data. These feed imports of master records, product margins, schemes, product
 * images, warranty data, transaction files and requisition vouchers, and each is handed to
 * ImportFileHelperDAL or ImportMasterDAL. Most actions first resolve the calling user from the
 * request through AppState, and that user supplies the company id or connection string passed
 * down. Name-keyed actions switch on a route string to pick the helper method and its fixed file
 * and sheet names. File actions save the first uploaded file under wwwroot before a DAL method
 * gets its path.
 */
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.IO;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;
using ERPServer.DataAccess;
using ERPServer.Models;
using ERPServer.Options;
using ImsPosLibraryCore.BusinessModels;
using ImsPosLibraryCore.Core;
using ImsPosLibraryCore.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.IdentityModel.Tokens;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SchemeEngine;

namespace ERPServer.API.Controllers
{
    /// <summary>
    /// The class has no route prefix, so each action is reached by the full route written on its
    /// own attribute.
    /// </summary>
    public class ImportMasterController : ControllerBase
    {
        private ImportFileHelperDAL _importFileHelperDAL;
        private ImportMasterDAL _importMasterDAL;
        private AppState _appState;
        private CommonDal _commonDal;
        /// <summary>
        /// Only importFileForTransaction and getRequisitionVoucher use these settings. They
        /// serialize the response themselves, so the client gets an indented JSON string rather
        /// than an object serialized by the framework.
        /// </summary>
        private JsonSerializerSettings _serializerSettings;


        /// <summary>
        /// The framework's dependency container supplies the dependencies, and the serializer
        /// settings are built once per controller instance.
        /// </summary>
        public ImportMasterController(ImportFileHelperDAL importFileHelperDAL, AppState appState, ImportMasterDAL importMasterDAL, CommonDal commonDal)
        {
            _importFileHelperDAL = importFileHelperDAL;
            _appState = appState;
            _importMasterDAL = importMasterDAL;
            _commonDal = commonDal;
            _serializerSettings = new JsonSerializerSettings()
            {
                Formatting = Formatting.Indented
            };
        }
        /// <summary>
        /// Imports the first uploaded form file into the master chosen by importName, which must
        /// equal one of the case labels exactly (matching is case-sensitive), or the result is 400.
        /// Every file in the form must have a .csv, .xlsx or .txt extension, but only the first is
        /// passed on. Any exception, including the validation ones thrown below, is caught and its
        /// message returned with status 200, so the client has to read the body to tell success
        /// from failure.
        /// </summary>
        [Route("api/masterImport2/{importName}"), Authorize, HttpPost]
        public async Task<IActionResult> MasterImport([FromRoute] string importName)
        {
            try
            {
                var connectingUser = _appState.GetConnectingUser(Request);
                string COMPANYID = connectingUser.userProfile.CompanyInfo.COMPANYID;
                var Files = Request.Form.Files;
                IFormFile directory = null;
                if (Files.Any())
                {
                    directory = Request.Form.Files[0];
                }
                // directory stays null when the form holds no file; the null-conditional operator
                // then yields a null name instead of throwing.
                string filename = directory?.FileName;
                string fileName = Path.GetFileNameWithoutExtension(filename);
                string extension = string.Empty;
                // ToLower makes the test case-insensitive, so "DATA.CSV" passes. extension ends up
                // holding the last file's extension: uploading a.csv then b.xlsx passes and leaves
                // ".xlsx", which is the value Product Status receives.
                foreach (IFormFile file in Files)
                {
                    extension = Path.GetExtension(file.FileName);
                    if (extension.ToLower() != ".csv" && extension.ToLower() != ".xlsx" && extension.ToLower() != ".txt")
                    {
                        throw new Exception("Invalid File. File should be in csv format");
                    }
                }
                // This runs after the loop, which does nothing for an empty collection, so an
                // empty upload ends here with the "Please select file" message.
                if (!Files.Any())
                {
                    throw new Exception("Please select file");
                }
                switch (importName)
                {
                    // Customer and Supplier share one helper and differ only in the file and sheet
                    // names passed.
                    case "Customer Master":
                        var response1 = await _importFileHelperDAL.CustomerLoadAndSaveCSV(directory, "Customer.xlsx", "Customer", COMPANYID, connectingUser, importName);
                        return new OkObjectResult(response1);
                    case "Supplier Master":
                        var response2 = await _importFileHelperDAL.CustomerLoadAndSaveCSV(directory, "Supplier.xlsx", "Supplier", COMPANYID, connectingUser, importName);
                        return new OkObjectResult(response2);
                    case "Category Master":
                        // Category, Variant, Brand and Sub Category all use
                        // BrandMasterLoadAndSaveCSV, and the second argument gets
                        // DateTime.Now.Ticks appended. For example, "Brand" plus the current tick
                        // count gives each upload a distinct name.
                        var response9 = await _importFileHelperDAL.BrandMasterLoadAndSaveCSV(directory, importName + DateTime.Now.Ticks.ToString(), importName, COMPANYID, connectingUser);
                        return new OkObjectResult(response9);
                    case "ExpiredDamaged":
                        var response3 = await _importFileHelperDAL.expiredDamagedUpload(directory, "DamagedExpired.xlsx", "Expired", COMPANYID, connectingUser, importName);
                        return new OkObjectResult(response3);
                    case "Opening Stocks":
                        var response4 = await _importFileHelperDAL.OpeningStockLoadAndSaveCSV(directory, "OpeningStocks.csv", "OpeningStocks", COMPANYID, connectingUser);
                        return new OkObjectResult(response4);
                    case "Variant Master":
                        var response5 = await _importFileHelperDAL.BrandMasterLoadAndSaveCSV(directory, "Variant" + DateTime.Now.Ticks.ToString(), importName, COMPANYID, connectingUser);
                        return new OkObjectResult(response5);
                    case "Product Status":
                        // This is the only case that passes the extension found during validation
                        // instead of a fixed file name and company id.
                        var response6 = await _importFileHelperDAL.ProductStatusUploadCSV(directory, connectingUser, extension);
                        return new OkObjectResult(response6);
                    case "Brand Master":
                        var response7 = await _importFileHelperDAL.BrandMasterLoadAndSaveCSV(directory, "Brand" + DateTime.Now.Ticks.ToString(), importName, COMPANYID, connectingUser);
                        return new OkObjectResult(response7);
                    case "Sub Category Master":
                        var response8 = await _importFileHelperDAL.BrandMasterLoadAndSaveCSV(directory, "Sub Category" + DateTime.Now.Ticks.ToString(), importName, COMPANYID, connectingUser);
                        return new OkObjectResult(response8);
                    case "Product Master Hierarchy":
                        var response25 = await _importFileHelperDAL.ItemMasterHierarchyLoadAndSaveCSV(directory, "ITEM_IMPORT_FORMAT_NONGARMENT", "ItemMaster", COMPANYID, connectingUser);
                        return new OkObjectResult(response25);
                    default:
                        return BadRequest();
                } 
            }
            catch (Exception ex)
            {
                // Returning the message with 200 means a failed import looks like success at the
                // HTTP level.
                return new OkObjectResult(ex.Message);
            }
        }

        /// <summary>
        /// Passes the JSON body, bound as object, and the route name unchanged to
        /// ProductMasterDataSapFromJsonDbInsert. There is no try/catch, so an exception from the
        /// helper leaves the action unhandled.
        /// </summary>
        [Route("api/masterImportJson/{importName}"), Authorize, HttpPost]
        public async Task<IActionResult> masterImportJson([FromRoute] string importName, [FromBody] object param)
        {
            var connectingUser = _appState.GetConnectingUser(Request);
            var response = await _importFileHelperDAL.ProductMasterDataSapFromJsonDbInsert(connectingUser, importName, param);
            return new OkObjectResult(response);
        }

        /// <summary>
        /// Fetches an error list keyed by company id plus a fixed name and file name per import.
        /// GetErrorListInExcel serves Customer, Supplier and Product Master, and GetErrorListInCsv
        /// serves the rest. The accepted names differ from MasterImport's: "Product Master" here,
        /// "Product Master Hierarchy" there, plus two names MasterImport does not accept. The
        /// helper calls are not awaited.
        /// </summary>
        [Route("api/masterImportErrorList2/{importName}"), Authorize, HttpGet]
        public async Task<IActionResult> MasterImportErrorList([FromRoute] string importName)
        {
            var connectingUser = _appState.GetConnectingUser(Request);
            string COMPANYID = connectingUser.userProfile.CompanyInfo.COMPANYID;

            switch (importName)
            {
                case "Customer Master":
                    var response1 = _importFileHelperDAL.GetErrorListInExcel(COMPANYID, "Customer", "Customer.xlsx");
                    return new OkObjectResult(response1);
                case "Supplier Master":
                    var response2 = _importFileHelperDAL.GetErrorListInExcel(COMPANYID, "Supplier", "Supplier.xlsx");
                    return new OkObjectResult(response2);
                case "Opening Stocks":
                    var response3 = _importFileHelperDAL.GetErrorListInCsv(COMPANYID, "OpeningStocks", "OpeningStocks.csv");
                    return new OkObjectResult(response3);
                case "MinQty & MaxQty Update":
                    var response8 = _importFileHelperDAL.GetErrorListInCsv(COMPANYID, "MinQty & MaxQty Update", "MinQty & MaxQty Update.csv");
                    return new OkObjectResult(response8);
                case "State Master":
                    var response9 = _importFileHelperDAL.GetErrorListInCsv(COMPANYID, "State Master", "State Master.csv");
                    return new OkObjectResult(response9);
                case "Product Master":
                    var response4 = _importFileHelperDAL.GetErrorListInExcel(COMPANYID, "ItemMaster", "ITEM_IMPORT_FORMAT_NONGARMENT.xlsx");
                    return new OkObjectResult(response4);
                default:
                    return BadRequest();
            }
        }

        /// <summary>
        /// Takes an edited list as JSON, converts the bound body to a string and sends it to a
        /// helper for each master, each with its own .csv file name. Opening Stocks is named
        /// "Opening Stocks" with a space here but "OpeningStocks" in the import and error-list
        /// actions. Unknown names give 400, and exceptions are not caught.
        /// </summary>
        [Route("api/masterImportCorrection/{importName}"), Authorize, HttpPost]
        public async Task<IActionResult> MasterImportCorrection([FromRoute] string importName, [FromBody] object CorrectedList)
        {
            var connectingUser = _appState.GetConnectingUser(Request);
            string COMPANYID = connectingUser.userProfile.CompanyInfo.COMPANYID;
            switch (importName)
            {
                case "Customer Master":
                    var response1 = await _importFileHelperDAL.CustomerLoadJSONAndSaveCSV(CorrectedList.ToString(), "Customer.csv", "Customer", COMPANYID, connectingUser);
                    return new OkObjectResult(response1);
                case "Supplier Master":
                    var response2 = await _importFileHelperDAL.SupplierLoadJSONAndSaveCSV(CorrectedList.ToString(), "Supplier.csv", "Supplier", COMPANYID, connectingUser);
                    return new OkObjectResult(response2);
                case "Opening Stocks":
                    var response3 = await _importFileHelperDAL.OpeningStockLoadJSONAndSaveCSV(CorrectedList.ToString(), "Opening Stocks.csv", "Opening Stocks", COMPANYID, connectingUser);
                    return new OkObjectResult(response3);
                case "MinQty & MaxQty Update":
                    var response4 = await _importFileHelperDAL.MinMaxQtyLoadJSONAndSaveCSV(CorrectedList.ToString(), "MinQty & MaxQty Update.csv", "MinQty & MaxQty Update", COMPANYID, connectingUser);
                    return new OkObjectResult(response4);
                case "State Master":
                    var response5 = await _importFileHelperDAL.StateMasterLoadJSONAndSaveCSV(CorrectedList.ToString(), "State Master.csv", "State Master", COMPANYID, connectingUser);
                    return new OkObjectResult(response5);
                default:
                    return BadRequest();
            }
        }

        /// <summary>
        /// Saves the first uploaded file, reads margin rows from it and inserts them. A missing or
        /// zero-length file returns the plain text "file not selected" with status 200 rather than
        /// an error code.
        /// </summary>
        [Route("api/insertMargins"), Authorize, HttpPost]
        public async Task<IActionResult> insertMargins()
        {
            var connectingUser = _appState.GetConnectingUser(Request);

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
            // The folder is resolved against the process's current working directory, not the
            // content root set in configuration.
            var path = Path.Combine(
                           Directory.GetCurrentDirectory(), "wwwroot", "Margins");
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            // Path.GetFileName keeps only the last segment of the client's name, so the file lands
            // directly in the Margins folder. FileMode.Create overwrites an earlier upload with
            // the same name.
            string filePath = Path.Combine(path, Path.GetFileName(file.FileName));
            using (var stream = new FileStream(filePath, FileMode.Create))
            {
                await file.CopyToAsync(stream);
            }
            // The using block has closed the stream by this point, so the saved file is complete
            // when its path is handed over together with the IFormFile.
            var productsMarginList = _importMasterDAL.ReadExcelFormat(filePath, file);
            // InsertProductMargin runs synchronously and, unlike the update path, also receives
            // the saved file path.
            var response = _importMasterDAL.InsertProductMargin(productsMarginList, connectingUser, filePath);
            return new OkObjectResult(new { message = "ok", response });
        }

        /// <summary>
        /// Follows the same save steps as insertMargins into the same Margins folder, so two
        /// uploads with the same file name overwrite each other. The parsed rows go to the awaited
        /// UpdateProductMargin, which receives no file path.
        /// </summary>
        [Route("api/UpdateMargins"), Authorize, HttpPost]
        public async Task<IActionResult> UpdateMargins()
        {
            var connectingUser = _appState.GetConnectingUser(Request);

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
            var path = Path.Combine(
                           Directory.GetCurrentDirectory(), "wwwroot", "Margins");
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            string filePath = Path.Combine(path, Path.GetFileName(file.FileName));
            using (var stream = new FileStream(filePath, FileMode.Create))
            {
                await file.CopyToAsync(stream);
            }
            var productsMarginList = _importMasterDAL.ReadExcelFormat(filePath, file);
            var response = await _importMasterDAL.UpdateProductMargin(productsMarginList, connectingUser);
            return new OkObjectResult(new { message = "ok", response });
        }

        /// <summary>
        /// Saves into wwwroot/schemes rather than Margins. ReadSchemesExcelFormat is the only DAL
        /// call and gets the path, user and file, and its result is returned without the "ok"
        /// wrapper.
        /// </summary>
        [Route("api/InsertPrimarySecondarySchemes"), Authorize, HttpPost]
        public async Task<IActionResult> InsertPrimarySecondarySchemes()
        {
            var connectingUser = _appState.GetConnectingUser(Request);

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
            var path = Path.Combine(
                           Directory.GetCurrentDirectory(), "wwwroot", "schemes");
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            string filePath = Path.Combine(path, Path.GetFileName(file.FileName));
            using (var stream = new FileStream(filePath, FileMode.Create))
            {
                await file.CopyToAsync(stream);
            }
            var response = await _importMasterDAL.ReadSchemesExcelFormat(filePath, connectingUser, file);
            return new OkObjectResult(response);
        }

        /// <summary>
        /// Saves into the Margins folder and calls the synchronous ReadSchemeExcelFormat
        /// (singular), which receives no IFormFile. The result is wrapped with message "ok"
        /// whatever it contains.
        /// </summary>
        [Route("api/UpdatePrimarySecondarySchemes"), Authorize, HttpPost]
        public async Task<IActionResult> UpdatePrimarySecondarySchemes()
        {
            var connectingUser = _appState.GetConnectingUser(Request);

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
            var path = Path.Combine(
                           Directory.GetCurrentDirectory(), "wwwroot", "Margins");
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            string filePath = Path.Combine(path, Path.GetFileName(file.FileName));
            using (var stream = new FileStream(filePath, FileMode.Create))
            {
                await file.CopyToAsync(stream);
            }
            var response = _importMasterDAL.ReadSchemeExcelFormat(filePath, connectingUser);
            return new OkObjectResult(new { message = "ok", response });

        }

        /// <summary>
        /// Binds a multipart form into formFileWithData: the file part comes from std.file and a
        /// JSON text part from std.data. A missing or empty file returns "file not selected" with
        /// 200. A DAL status other than "ok" returns 400 with only response.message, and exceptions
        /// return 400 with their message.
        /// </summary>
        [Route("api/saveSchemeFromExcelNew"), Authorize, HttpPost]
        public async Task<IActionResult> saveSchemeFromExcelNew([FromForm]formFileWithData std)
        {
            try
            {
                var connectingUser = _appState.GetConnectingUser(Request);

                var file = std.file;
                if (file == null || file.Length == 0)
                {
                    return Content("file not selected");
                }
                var path = Path.Combine(
                               Directory.GetCurrentDirectory(), "wwwroot", "Margins");
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
                string filePath = Path.Combine(path, Path.GetFileName(file.FileName));
                using (var stream = new FileStream(filePath, FileMode.Create))
                {
                    await file.CopyToAsync(stream);
                }
                // data is parsed as dynamic so its selectedsapList and selectedStateList members
                // can be read by name. Each member is serialized back to JSON and deserialized
                // into a typed list; for example, ["MH","GJ"] becomes a List<string> of two
                // entries.
                dynamic selectedData = JsonConvert.DeserializeObject<object>(std.data);

                FunctionResponse response = _importMasterDAL.ConvertFileToList(filePath, JsonConvert.DeserializeObject<List<mainCompanyModel>>(JsonConvert.SerializeObject(selectedData.selectedsapList)), JsonConvert.DeserializeObject<List<string>>(JsonConvert.SerializeObject(selectedData.selectedStateList)), connectingUser);
                if (response.status == "ok")
                {
                    return new OkObjectResult(response);
                }
                else
                {
                    return new BadRequestObjectResult(response.message);
                }
                
            }
            catch (Exception ex)
            {
                return new BadRequestObjectResult(ex.Message);

            }
        }

        /// <summary>
        /// Each scheme's primary, secondary and liquidation discounts are divided by 100 in place
        /// before the insert, so the client sends percentages such as 15 and the DAL receives the
        /// divided values. A null schemeList makes the foreach throw, and the catch turns that into
        /// 400.
        /// </summary>
        [Route("api/saveSchemeManualNew"), Authorize, HttpPost]
        public async Task<IActionResult> saveSchemeManualNew([FromBody]manualSchemeClass schemes)
        {
            try
            {
                var connectingUser = _appState.GetConnectingUser(Request);
                foreach (var scheme in schemes.schemeList)
                {
                    scheme.PRIMARYDISCOUNT = scheme.PRIMARYDISCOUNT / 100;
                    scheme.SECONDARYDISCOUNT = scheme.SECONDARYDISCOUNT / 100;
                    scheme.LIQUIDATIONDISCOUNT = scheme.LIQUIDATIONDISCOUNT / 100;
                }
                // This action passes the user's MasterDBConnectionString instead of the user
                // object, along with the party, area and scheme lists from the same body.
                var response = _importMasterDAL.insertProductScheme(schemes.partySchemeList, schemes.areaSchemeList, schemes.schemeList, connectingUser.MasterDBConnectionString);
                if (response.status == "ok")
                {
                    return new OkObjectResult(response);
                }
                else
                {
                    return new BadRequestObjectResult(response.message);
                }
            }
            catch (Exception ex)
            {
                return new BadRequestObjectResult(ex.Message);

            }

        }

        /// <summary>
        /// Copies the first uploaded file through CopyFile into "ProductImage" under the client's
        /// file name, and does not look up the connecting user. Statuses "ok" and "errorValidation"
        /// both return 200 with the whole response as a JSON string. Any other status returns 400
        /// with only response.result serialized, and exceptions are not caught.
        /// </summary>
        [Route("api/uploadFileMasterAnonymous"), Authorize, HttpPost]
        public async Task<IActionResult> uploadfileAnonymous()
        {
            var Files = Request.Form.Files;
            IFormFile file = null;
            if (Files.Any())
            {
                file = Request.Form.Files[0];
            }
            string filename = file.FileName;
            string fileName = Path.GetFileNameWithoutExtension(filename);
            var response = await _importMasterDAL.CopyFile(file, "ProductImage", filename);
            if (response.status == "ok")
            {
                var json = JsonConvert.SerializeObject(response);
                return new OkObjectResult(json);
            }
            if (response.status == "errorValidation")
            {
                var json = JsonConvert.SerializeObject(response);
                return new OkObjectResult(json);
            }
            else
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(response.result));
            }

        }

        /// <summary>
        /// The body binds to FunctionRequest&lt;warrantyInfoImg&gt; and goes to insertWarrantyInfo
        /// with the user. On "ok" the response object itself is returned. Any other status returns
        /// 400 with the serialized result, and an exception returns 400 with its message.
        /// </summary>
        [Route("api/uploadWarrantyImg"), Authorize, HttpPost]
        public async Task<IActionResult> uploadWarrantyImg([FromBody]FunctionRequest<warrantyInfoImg> warrantyInfo)
        {
            try
            {
                var connectingUser = _appState.GetConnectingUser(Request);

                var response = await _importMasterDAL.insertWarrantyInfo(warrantyInfo, connectingUser);
                if (response.status == "ok")
                {
                    var json = JsonConvert.SerializeObject(response);
                    return new OkObjectResult(response);
                }
                else
                {
                    return new BadRequestObjectResult(JsonConvert.SerializeObject(response.result));
                }
            }
            catch (Exception ex)
            {
                return new BadRequestObjectResult(ex.Message);

            }
        }

        /// <summary>
        /// Validation follows MasterImport but allows only .csv and .xlsx. Only the first file is
        /// processed, while the extension passed is the last file's. The route prefix is passed
        /// through unchanged. Errors return 400 with a JSON-serialized string, so a message arrives
        /// wrapped in quotes.
        /// </summary>
        [Authorize, HttpPost, Route("api/importFileForTransaction2/{prefix}")]
        public async Task<IActionResult> importFileForTransaction([FromRoute] string prefix)
        {
            try
            {
                
                var connectingUser = _appState.GetConnectingUser(Request);
                var Files = Request.Form.Files;
                string extension = string.Empty;
                foreach (IFormFile file in Files)
                {
                    extension = Path.GetExtension(file.FileName);
                    if (extension.ToLower() != ".csv" && extension.ToLower() != ".xlsx")
                    {
                        throw new Exception("Invalid File. File should be in csv format");
                    }
                }
                if (!Files.Any())
                {
                    throw new Exception("Please select file");
                }
                var response = await _importMasterDAL.ProcessImportFileForTransaction(connectingUser, Request.Form.Files[0], prefix, extension);
                if (response.status == "ok")
                {
                    var json = JsonConvert.SerializeObject(response, _serializerSettings);
                    return new OkObjectResult(json);
                }
                else
                {
                    return new BadRequestObjectResult(JsonConvert.SerializeObject(response.result));
                }
            }
            catch (Exception ex)
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(ex.Message));
            }
        }

        /// <summary>
        /// The body binds as dynamic. A null body returns 400 with "Invalid voucher" before the DAL
        /// is called. The preset "invalid mode" response is replaced by the DAL result. Because
        /// response is dynamic, the status comparison is resolved at runtime against whatever
        /// object getRequisitionVoucherAsync returns.
        /// </summary>
        [Route("api/getRequisitionVoucher"), Authorize, HttpPost]
        public async Task<IActionResult> getRequisitionVoucher([FromBody] dynamic VoucherObj)
        {
            try
            {
                var connectingUser = _appState.GetConnectingUser(Request);

                dynamic response = new FunctionResponse() { status = "error", result = "invalid mode" };
                if (VoucherObj == null)
                {
                    return new BadRequestObjectResult(JsonConvert.SerializeObject("Invalid voucher"));
                }
                response = await _importMasterDAL.getRequisitionVoucherAsync(connectingUser, VoucherObj);
                if (response.status == "ok")
                {
                    var rtjson = JsonConvert.SerializeObject(response, _serializerSettings);
                    return new OkObjectResult(rtjson);
                }
                else
                {
                    return new BadRequestObjectResult(JsonConvert.SerializeObject(response.result));
                }
            }
            catch (Exception ex)
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(ex.Message));
            }
        }

    }
}
