/*
 * Exposes HTTP endpoints for brand types and brand catalog images. Each action passes the caller's
 * connecting user, taken from the request, to BrandTypeDAL, then returns a 200 when the DAL status
 * is "ok" and a 400 otherwise. The catalog save also manages image files under Uploads/BrandImages
 * in the content root. AddCatalogImage resizes and writes the new image first, and the record is
 * then saved with its relative path. After a successful save, an older file for the same brand is
 * removed; after a failed save, the new file is deleted instead. IsInsideFolder keeps the paths
 * that AddCatalogImage writes and DeleteCatalogImage deletes inside that folder.
 */
using ERPServer.DataAccess;
using ERPServer.Models;
using ERPServer.Options;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using SixLabors.ImageSharp.Processing;
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;

namespace ERPServer.Controllers
{
    public class BrandTypeController : Controller
    {

        private ERPServer.DataAccess.BrandTypeDAL _BrandTypeCon;
        private AppState _appState { get; }
        private readonly IWebHostEnvironment _hostingEnvironment;
        private readonly ImsPosLibraryCore.Models.IInitialDal _initialDal;
        /// <summary>
        /// Indented formatting is applied to the success bodies; most error bodies are serialized
        /// without these settings.
        /// </summary>
        Newtonsoft.Json.JsonSerializerSettings _serializerSettings;

        public BrandTypeController(BrandTypeDAL brandTypeCon, AppState appState, IWebHostEnvironment hostEnvironment, ImsPosLibraryCore.Models.IInitialDal initialDal)
        {
            this._BrandTypeCon = brandTypeCon;
            this._appState = appState;
            this._initialDal = initialDal;
            this._serializerSettings = new JsonSerializerSettings()
            {
                Formatting = Formatting.Indented
            };
            this._hostingEnvironment = hostEnvironment;
        }

        #region "Brand Type Screens"

        /// <summary>
        /// Only result.result is sent, not the status envelope, and there is no try/catch, so a DAL
        /// exception leaves this action unhandled.
        /// </summary>
        [HttpGet, Authorize(), Route("api/getAllBrandTypeList")]
        public async Task<IActionResult> getAllBrandTypeList()
        {
            ImsPosLibraryCore.Models.ConnectingUser connectingUser = _appState.GetConnectingUser(Request);
            var result = await _BrandTypeCon.getBrandTypeList(connectingUser);

            if (result.status == "ok")
            {
                var json = JsonConvert.SerializeObject(result.result, _serializerSettings);
                return Ok(json);
            }
            return BadRequest(JsonConvert.SerializeObject(result.result, _serializerSettings));

        }

        /// <summary>
        /// Query values go to the DAL as received; a missing currentPage or maxResultCount binds to
        /// 0, and the DAL decides what sort and filters mean.
        /// </summary>
        [HttpGet, Authorize(), Route("api/getAllBrandTypePagedList")]
        public async Task<IActionResult> getAllBrandTypePagedList([FromQuery] int currentPage, [FromQuery] int maxResultCount, [FromQuery] string sort, [FromQuery] string filters)
        {
            ImsPosLibraryCore.Models.ConnectingUser connectingUser = _appState.GetConnectingUser(Request);
            var result = await _BrandTypeCon.getBrandTypePagedList(connectingUser, currentPage, maxResultCount, sort, filters);

            if (result.status == "ok")
            {
                var json = JsonConvert.SerializeObject(result.result, _serializerSettings);
                return Ok(json);
            }
            return BadRequest(JsonConvert.SerializeObject(result.result, _serializerSettings));
        }


        /// <summary>
        /// Any JSON body is accepted as a plain object. Success returns the whole DAL result,
        /// status included, unlike the list endpoints. An exception becomes a 400 whose body is the
        /// message as a JSON string.
        /// </summary>
        [Authorize()]
        [HttpPost, Route("api/getBrandType")]
        public async Task<IActionResult> getBrandType([FromBody] object queryObj)
        {
            try
            {
                ImsPosLibraryCore.Models.ConnectingUser connectingUser = _appState.GetConnectingUser(Request);
                var result = await _BrandTypeCon.getBrandType(connectingUser, queryObj);
                if (result.status == "ok")
                {
                    var json = JsonConvert.SerializeObject(result, _serializerSettings);
                    return Ok(json);
                }
                return BadRequest(JsonConvert.SerializeObject(result.result));
            }
            catch (Exception ex)
            {

                return BadRequest(JsonConvert.SerializeObject(ex.Message));
            }

        }

        /// <summary>
        /// Success returns the whole DAL result envelope, and there is no try/catch around the
        /// save.
        /// </summary>
        [HttpPost, Authorize(), Route("api/saveBrandType")]
        public async Task<IActionResult> saveBrandType([FromBody] RequestDto<Models.Dto.BrandTypeDto> param)
        {
            ImsPosLibraryCore.Models.ConnectingUser connectingUser = _appState.GetConnectingUser(Request);
            var result = await _BrandTypeCon.saveBrandType(connectingUser, param);

            if (result.status == "ok")
            {
                var json = JsonConvert.SerializeObject(result, _serializerSettings);
                return Ok(json);
            }
            return BadRequest(JsonConvert.SerializeObject(result.result));
        }

        /// <summary>
        /// Form binding is used because the request carries an uploaded image file alongside the
        /// catalog fields.
        /// </summary>
        [HttpPost, Authorize, Route("api/addEdit-catalog")]
        public async Task<IActionResult> addEditCatalog([FromForm] Models.Dto.CatalogMaster catalogMaster)
        {
            string imagePath = null;
            try
            {
                ImsPosLibraryCore.Models.ConnectingUser connectingUser = _appState.GetConnectingUser(Request);

                var catalog = catalogMaster;

                // The image is written before the record is saved, and the old one for this brand
                // is removed only after the save succeeds. A failed save therefore has to clean up
                // the new file below.
                imagePath = await AddCatalogImage(catalogMaster, catalogMaster.brand_code);

                // catalog and catalogMaster are the same object, so the saved record gets this
                // path. With no upload it is null, which replaces any image_path the client sent.
                catalog.image_path = imagePath;

                // Add mode requires an image. In edit mode a missing image is allowed and the save
                // goes ahead with a null path.
                if (string.IsNullOrEmpty(catalogMaster.image_path) && catalogMaster.mode == "add")
                {
                    return BadRequest("Cannot Save image");
                }

                var result = await _BrandTypeCon.saveCategoryMaster(connectingUser, catalogMaster);

                if (result.status == "ok")
                {
                    // Old files are cleared only when a new file was written, so an edit without
                    // an image keeps the brand's current file.
                    if (imagePath != null)
                    {
                        DeleteOldCatalogImages(catalogMaster.brand_code, imagePath);
                    }
                    var json = JsonConvert.SerializeObject(result, _serializerSettings);
                    return Ok(json);
                }
                else
                {
                    // image_path holds the same value as imagePath here, so this removes the file
                    // just written; when it is null nothing is deleted.
                    DeleteCatalogImage(catalogMaster.image_path);
                    return BadRequest(JsonConvert.SerializeObject(result.result));
                }


            }
            catch (Exception ex)
            {
                // Only a file written by this request is removed here. DeleteCatalogImage only
                // deletes inside Uploads/BrandImages.
                DeleteCatalogImage(imagePath);
                return BadRequest(ex.Message);
            }
        }

        /// <summary>
        /// Returns the full DAL result envelope for a page of brand images, using the same paging
        /// query parameters as the brand type list.
        /// </summary>
        [HttpGet, Authorize(), Route("api/get-brand-image")]
        public async Task<IActionResult> getAllBrandImage([FromQuery] int currentPage, [FromQuery] int maxResultCount, [FromQuery] string sort, [FromQuery] string filters)
        {
            try
            {
                ImsPosLibraryCore.Models.ConnectingUser connectingUser = _appState.GetConnectingUser(Request);
                var result = await _BrandTypeCon.getAllBrandwiseImage(connectingUser, currentPage, maxResultCount, sort, filters);

                if (result.status == "ok")
                {
                    var json = JsonConvert.SerializeObject(result, _serializerSettings);
                    return Ok(json);
                }
                return BadRequest(JsonConvert.SerializeObject(result.result));
            }
            catch (Exception ex)
            {
                return BadRequest(ex.Message);
            }
        }

        /// <summary>
        /// No login is needed, and no connecting user is built. The lookup runs against the master
        /// database connection string from _initialDal, keyed only by brand code.
        /// </summary>
        [HttpGet, AllowAnonymous, Route("api/get-brand-image-by-id")]
        public async Task<IActionResult> getAllBrandImageById([FromQuery] string brand_code)
        {
            try
            {
                string MasterDB = _initialDal.getMasterDbConnectionString();

                var result = await _BrandTypeCon.getBrandwiseImageById(MasterDB, brand_code);

                if (result.status == "ok")
                {
                    var json = JsonConvert.SerializeObject(result, _serializerSettings);
                    return Ok(json);
                }
                return BadRequest(JsonConvert.SerializeObject(result.result));
            }
            catch (Exception ex)
            {
                return BadRequest(ex.Message);
            }
        }


        /// <summary>
        /// Takes paging parameters rather than an id, and returns result.result rather than the
        /// envelope that get-brand-image returns.
        /// </summary>
        [HttpGet, Authorize(), Route("api/get-all-brand-manual")]
        public async Task<IActionResult> getAllBrandManualImageById([FromQuery] int currentPage, [FromQuery] int maxResultCount, [FromQuery] string sort, [FromQuery] string filters)
        {
            try
            {
                ImsPosLibraryCore.Models.ConnectingUser connectingUser = _appState.GetConnectingUser(Request);
                var result = await _BrandTypeCon.getAllBrandManualList(connectingUser, currentPage, maxResultCount, sort, filters);

                if (result.status == "ok")
                {
                    var json = JsonConvert.SerializeObject(result.result, _serializerSettings);
                    return Ok(json);
                }
                return BadRequest(JsonConvert.SerializeObject(result.result));
            }
            catch (Exception ex)
            {
                return BadRequest(ex.Message);
            }
        }

        /// <summary>
        /// Returns null when no image was uploaded; otherwise returns the relative stored path, for
        /// example "Uploads/BrandImages/B01" plus ticks plus ".png".
        /// </summary>
        private async Task<string> AddCatalogImage(Models.Dto.CatalogMaster file, string brandCode)
        {

            if (file == null || file.image == null)
            {
                return null;
            }

            string Root = _hostingEnvironment.ContentRootPath;

            string subfolder = @"Uploads";

            string subsubfolder = "BrandImages";

            string folderPath = Path.Combine(Root, subfolder, subsubfolder);

            // CreateDirectory also creates a missing Uploads parent, so the first upload works on
            // a fresh content root.
            if (!Directory.Exists(folderPath))
            {
                Directory.CreateDirectory(folderPath);
            }

            // Save the image file to the specified path

            var file_extension = Path.GetExtension(file.image.FileName);

            // The tick count makes each name distinct and gives DeleteOldCatalogImages the digit
            // suffix it matches on. The extension comes from the upload even though the bytes
            // written are always JPEG.
            var file_Name = brandCode + DateTime.Now.Ticks.ToString() + file_extension;

            string filePath2 = Path.Combine(subfolder, subsubfolder, file_Name);
            string fullFilePath = Path.Combine(folderPath, file_Name);

            // The brand code comes from the form, so one like "../x" would resolve to Uploads/x.
            // That is rejected here, before anything is written.
            if (!IsInsideFolder(fullFilePath, folderPath))
            {
                throw new Exception("Invalid brand code.");
            }

            using (Stream inputStream = file.image.OpenReadStream())
            {
                // Image.Load throws on data it cannot decode; no file exists yet at that point, so
                // nothing needs removing.
                using (SixLabors.ImageSharp.Image image = SixLabors.ImageSharp.Image.Load(inputStream))
                {
                    image.Mutate(x =>
                    {
                        // Crop mode fills the whole 300 by 300 box and trims the overflow, so
                        // every stored image has exactly those dimensions.
                        x.Resize(new SixLabors.ImageSharp.Processing.ResizeOptions
                        {
                            Size = new SixLabors.ImageSharp.Size(300, 300),
                            Mode = SixLabors.ImageSharp.Processing.ResizeMode.Crop
                        });
                    });

                    var encoder = new SixLabors.ImageSharp.Formats.Jpeg.JpegEncoder { Quality = 75  };

                    using (var memoryStream = new MemoryStream())
                    {
                        image.Save(memoryStream, encoder);

                        // The limit of 1,000,000 bytes is checked on the encoded bytes in memory,
                        // so an oversized result never reaches disk.
                        if (memoryStream.Length > 1000000)
                        {
                            throw new Exception("Image file size exceeds 1 MB after compression.");
                        }

                        // Save leaves the position at the end of the stream; without rewinding,
                        // CopyToAsync would write an empty file.
                        memoryStream.Seek(0, SeekOrigin.Begin);


                        // FileMode.Create overwrites a file of the same name rather than failing.
                        using (var fileStream = new FileStream(fullFilePath, FileMode.Create))
                        {
                            await memoryStream.CopyToAsync(fileStream);
                        }
                    }
                }
            }

            // Path.Combine with one argument returns it unchanged. Backslashes become forward
            // slashes so the stored path has the same form on every platform.
            string forDB = Path.Combine(filePath2).Replace("\\", "/");

            return forDB;

        }

        /// <summary>
        /// Path.GetFullPath resolves ".." segments before the prefix test. The added trailing
        /// separator stops a sibling folder from matching: ".../BrandImagesOld/a.jpg" does not
        /// start with ".../BrandImages/". An empty path returns false.
        /// </summary>
        private static bool IsInsideFolder(string path, string folder)
        {
            if (string.IsNullOrEmpty(path))
            {
                return false;
            }

            string fullPath = Path.GetFullPath(path);
            string baseFull = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return fullPath.StartsWith(baseFull, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Returns a status message that the callers ignore, and catches every exception, so
        /// cleanup never changes the response.
        /// </summary>
        private string DeleteCatalogImage(string path)
        {
            try
            {

                // A null or empty path is passed through as is, IsInsideFolder rejects it, and
                // "File not found." is returned. Relative paths are resolved against the content
                // root, matching what AddCatalogImage returns.
                string fullPath = string.IsNullOrEmpty(path) ? path : Path.Combine(_hostingEnvironment.ContentRootPath, path);
                if (IsInsideFolder(fullPath, Path.Combine(_hostingEnvironment.ContentRootPath, "Uploads", "BrandImages")) && System.IO.File.Exists(fullPath))
                {
                    System.IO.File.Delete(fullPath);
                    return "File deleted successfully.";
                }
                else
                {
                    return "File not found.";
                }
            }
            catch (Exception ex)
            {
                return "Error occurred while deleting the file: " + ex.Message;
            }
        }

        /// <summary>
        /// This does not throw, so a cleanup failure cannot undo a save that already succeeded.
        /// </summary>
        private void DeleteOldCatalogImages(string brandCode, string keepPath)
        {
            try
            {
                string folderPath = Path.Combine(_hostingEnvironment.ContentRootPath, "Uploads", "BrandImages");
                // keepPath is the relative stored path, but only its file name is compared,
                // because GetFiles returns full paths.
                string keepName = Path.GetFileName(keepPath);

                // Only the first file named brand code plus ticks is deleted, because of the
                // break below. Any further matches stay on disk.
                string[] files = Directory.GetFiles(folderPath);

                //delete image
                foreach (string filePath in files)
                {
                    FileInfo fileInfo = new FileInfo(filePath);
                    string nameNoExt = Path.GetFileNameWithoutExtension(fileInfo.Name);
                    // A name that does not start with the brand code gets an empty suffix and
                    // fails the length test. For brand "B01", the file of brand "B012" leaves "2"
                    // plus ticks, one digit too long, so it is not matched.
                    string suffix = nameNoExt.StartsWith(brandCode) ? nameNoExt.Substring(brandCode.Length) : "";
                    // The suffix must have as many digits as the current tick count, and the file
                    // just written is excluded by name.
                    if (fileInfo.Name != keepName && suffix.Length == DateTime.Now.Ticks.ToString().Length && suffix.All(char.IsDigit))
                    {
                        fileInfo.Delete();
                        break;
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The brand code comes from the query string, and the DAL does the removal; this action
        /// touches no files on disk. Success serializes the envelope without indentation.
        /// </summary>
        [Authorize()]
        [HttpPost, Route("api/removeBrandImage")]
        public async Task<IActionResult> removeBrandImage([FromQuery] string Brand_Code)
        {
            try
            {
                ImsPosLibraryCore.Models.ConnectingUser connectingUser = _appState.GetConnectingUser(Request);
                var result = await _BrandTypeCon.removeBrandImage(connectingUser, Brand_Code);
                if (result.status == "ok")
                {
                    var json = JsonConvert.SerializeObject(result);
                    return Ok(json);
                }
                return BadRequest(JsonConvert.SerializeObject(result.result));
            }
            catch (Exception ex)
            {

                return BadRequest(JsonConvert.SerializeObject(ex.Message));
            }

        }

        #endregion

    }
}
