/*
 * Keeps brand types in the tenant database and the brand catalog in the master database. Master
 * builds a ConnectingUser aimed at the master connection string, and every catalog call runs
 * through it except getBrandwiseImageById, which is given the connection string directly. Catalog
 * rows store an image path relative to the content root. Reading a row loads the file as base64.
 * Removing an image deletes the file only when it lies inside Uploads/BrandImages, and it clears
 * the stored path in every case.
 */
using Dapper;
using ERPServer.Models;
using ERPServer.Models.Dto;
using ImsPosLibraryCore.Models;
using Microsoft.AspNetCore.Hosting;
using System;
using System.IO;
using System.Threading.Tasks;

namespace ERPServer.DataAccess
{
    /// <summary>
    /// Brand types (table BRANDTYPE, key BrandTypeCode) and the brand catalog of the master
    /// database (CATALOG_MASTER: a brand's image file under the content root's Uploads/BrandImages
    /// and description).
    /// </summary>
    public class BrandTypeDAL
    {
        /// <summary>
        /// Used by the list, paged and single reads, and mapped onto BrandTypeDto.
        /// </summary>
        private const string BrandTypeQuery = "SELECT [BrandTypeCode], [BrandTypeName], [Status], [STAMP], [CreateBy], [UpdatedBy] FROM [dbo].[BRANDTYPE]";
        /// <summary>
        /// Style 120 turns the two dates into 19-character yyyy-mm-dd hh:mi:ss text, so the client
        /// receives strings rather than DateTime values.
        /// </summary>
        private const string CatalogQuery = "SELECT [id], [brand_code], [image_path], [brand_description], CONVERT(VARCHAR(19), [added_date], 120) AS [added_date], [added_by], CONVERT(VARCHAR(19), [updated_date], 120) AS [updated_date], [updated_by] FROM [dbo].[CATALOG_MASTER]";
        private readonly DbConnectionInfo _dbConnectionInfo;
        private readonly IWebHostEnvironment _env;

        public BrandTypeDAL(DbConnectionInfo dbConnectionInfo, IWebHostEnvironment env)
        {
            _dbConnectionInfo = dbConnectionInfo;
            _env = env;
        }

        public Task<FunctionResponse> getBrandTypeList(ConnectingUser conUser)
        {
            return _dbConnectionInfo.getList<BrandTypeDto>(conUser, BrandTypeQuery + " ORDER BY [BrandTypeName]");
        }

        public Task<FunctionResponse> getBrandTypePagedList(ConnectingUser conUser, int currentPage, int maxResultCount, string sort, string filters)
        {
            // BrandTypeName is the column name passed to getPagedList.
            return _dbConnectionInfo.getPagedList(conUser, BrandTypeQuery, currentPage, maxResultCount, sort, filters, "BrandTypeName");
        }

        public Task<FunctionResponse> getBrandType(ConnectingUser conUser, object queryObj)
        {
            return _dbConnectionInfo.Run(conUser, async con =>
            {
                // A BrandTypeCode in the body that matches no row gives "Brand type not found".
                var brandType = await con.QueryFirstOrDefaultAsync<BrandTypeDto>(BrandTypeQuery + " WHERE [BrandTypeCode] = @BrandTypeCode", new { BrandTypeCode = RequestBody.Value(queryObj, "BrandTypeCode") });
                if (brandType == null)
                    return new FunctionResponse { status = "error", result = "Brand type not found" };
                return new FunctionResponse { status = "ok", result = brandType };
            });
        }

        public Task<FunctionResponse> saveBrandType(ConnectingUser conUser, RequestDto<BrandTypeDto> param)
        {
            return _dbConnectionInfo.SaveStamped(conUser, param, "[dbo].[BRANDTYPE]", "BrandTypeCode", "Brand type");
        }

        private static ConnectingUser Master(ConnectingUser conUser)
        {
            // Only user is carried over, so added_by and updated_by come from the caller. Other
            // members of conUser stay at their defaults.
            return new ConnectingUser { user = conUser.user, userConnectionString = conUser.MasterDBConnectionString };
        }

        /// <summary>
        /// Adds ("add") or updates (by id) a catalog row in the master database; an update without
        /// a new image keeps the one it has.
        /// </summary>
        public Task<FunctionResponse> saveCategoryMaster(ConnectingUser conUser, CatalogMaster catalog)
        {
            return _dbConnectionInfo.Run(Master(conUser), async con =>
            {
                // One parameter object serves both the INSERT and the UPDATE. user is taken from
                // conUser, not from the catalog.
                var values = new { catalog.id, catalog.brand_code, catalog.image_path, catalog.brand_description, user = conUser.user };
                // The test is exact and case-sensitive: only "add" inserts, and every other mode,
                // null included, updates by id.
                if (catalog.mode == "add")
                {
                    // SCOPE_IDENTITY returns the new row's id, which goes back to the caller in
                    // result2.
                    int id = await con.ExecuteScalarAsync<int>("INSERT INTO [dbo].[CATALOG_MASTER] ([brand_code], [image_path], [brand_description], [added_date], [added_by]) VALUES (@brand_code, @image_path, @brand_description, GETDATE(), @user); SELECT SCOPE_IDENTITY()", values);
                    return new FunctionResponse { status = "ok", result = "Catalog saved", result2 = id };
                }
                // A null image_path keeps the stored path because of the ISNULL. An empty string
                // is not null, so it replaces the stored path.
                int rows = await con.ExecuteAsync("UPDATE [dbo].[CATALOG_MASTER] SET [brand_code] = @brand_code, [image_path] = ISNULL(@image_path, [image_path]), [brand_description] = @brand_description, [updated_date] = GETDATE(), [updated_by] = @user WHERE [id] = @id", values);
                // No row with that id means the update changed nothing, and the answer is an
                // error.
                if (rows == 0)
                    return new FunctionResponse { status = "error", result = "Catalog not found" };
                return new FunctionResponse { status = "ok", result = "Catalog updated", result2 = catalog.id };
            });
        }

        /// <summary>
        /// The catalog rows that have an image.
        /// </summary>
        public Task<FunctionResponse> getAllBrandwiseImage(ConnectingUser conUser, int currentPage, int maxResultCount, string sort, string filters)
        {
            // The filter keeps only rows where image_path is not null. brand_code is the column
            // name passed to getPagedList.
            return _dbConnectionInfo.getPagedList(Master(conUser), CatalogQuery + " WHERE [image_path] IS NOT NULL", currentPage, maxResultCount, sort, filters, "brand_code");
        }

        /// <summary>
        /// The catalog rows that have a description (the brand's manual).
        /// </summary>
        public Task<FunctionResponse> getAllBrandManualList(ConnectingUser conUser, int currentPage, int maxResultCount, string sort, string filters)
        {
            // ISNULL turns a null description into '', so both null and empty descriptions are
            // left out.
            return _dbConnectionInfo.getPagedList(Master(conUser), CatalogQuery + " WHERE ISNULL([brand_description], '') <> ''", currentPage, maxResultCount, sort, filters, "brand_code");
        }

        /// <summary>
        /// The brand's catalog row, with its image file's bytes as base64 in image_byte.
        /// </summary>
        public Task<FunctionResponse> getBrandwiseImageById(string masterConnectionString, string brand_code)
        {
            // The ConnectingUser here carries only a connection string, with no user.
            return _dbConnectionInfo.Run(new ConnectingUser { userConnectionString = masterConnectionString }, async con =>
            {
                // Only the first row for the brand_code is used.
                var catalog = await con.QueryFirstOrDefaultAsync<CatalogMaster>(CatalogQuery + " WHERE [brand_code] = @brand_code", new { brand_code });
                if (catalog == null)
                    return new FunctionResponse { status = "error", result = "No catalog for the brand " + brand_code };
                // The stored path is joined to ContentRootPath. An empty or null path skips the
                // file read.
                string file = string.IsNullOrEmpty(catalog.image_path) ? null : Path.Combine(_env.ContentRootPath, catalog.image_path);
                // A missing file is not an error: the row is still returned, and image_byte is not
                // filled.
                if (file != null && File.Exists(file))
                    catalog.image_byte = Convert.ToBase64String(await File.ReadAllBytesAsync(file));
                return new FunctionResponse { status = "ok", result = catalog };
            });
        }

        /// <summary>
        /// Deletes the brand's image file and clears its path.
        /// </summary>
        public Task<FunctionResponse> removeBrandImage(ConnectingUser conUser, string Brand_Code)
        {
            return _dbConnectionInfo.Run(Master(conUser), async con =>
            {
                // A brand whose image_path is null counts the same as having no catalog row.
                var path = await con.QueryFirstOrDefaultAsync<string>("SELECT [image_path] FROM [dbo].[CATALOG_MASTER] WHERE [brand_code] = @Brand_Code AND [image_path] IS NOT NULL", new { Brand_Code });
                if (path == null)
                    return new FunctionResponse { status = "error", result = "No image for the brand " + Brand_Code };
                // The trailing separator makes the prefix test match only files inside this
                // folder. Without it, a sibling folder such as BrandImagesOld would also pass.
                string folder = Path.GetFullPath(Path.Combine(_env.ContentRootPath, "Uploads", "BrandImages")) + Path.DirectorySeparatorChar;
                path = Path.GetFullPath(Path.Combine(_env.ContentRootPath, path));
                // Both paths are made absolute with GetFullPath before the comparison, so ".."
                // segments are resolved first. A path outside the folder, or a file that is
                // already gone, is not deleted.
                if (path.StartsWith(folder) && File.Exists(path))
                    File.Delete(path);
                // The path is cleared on every row with this brand_code, even when no file was
                // deleted.
                await con.ExecuteAsync("UPDATE [dbo].[CATALOG_MASTER] SET [image_path] = NULL, [updated_date] = GETDATE(), [updated_by] = @user WHERE [brand_code] = @Brand_Code", new { Brand_Code, user = conUser.user });
                return new FunctionResponse { status = "ok", result = "Brand image removed" };
            });
        }
    }
}
