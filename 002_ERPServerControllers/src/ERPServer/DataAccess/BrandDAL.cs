/*
 * Reads and saves the rows of the brand tree. The rows sit at different levels in one BRAND table
 * and are linked by PARENTBRANDCODE. Most reads go through the private List helper, which adds a
 * WHERE fragment and the BrandName order to BrandQuery. Paged reads go to
 * DbConnectionInfo.getPagedList. The central report does the same read against a second connection
 * string, and saving goes to SaveStamped.
 */
using Dapper;
using ERPServer.Models.Dto;
using ImsPosLibraryCore.Models;
using System;
using System.Threading.Tasks;

namespace ERPServer.DataAccess
{
    /// <summary>
    /// Brands and the levels above them (table BRAND, key BrandId): a row's PARENTBRANDCODE is its
    /// parent's BrandId, its TYPE the level ("DIVISION", "VERTICAL", "Category", "Brand").
    /// </summary>
    public class BrandDAL
    {
        /// <summary>
        /// This select feeds List, getBrand and both paged reads, and it maps onto BrandDto.
        /// </summary>
        private const string BrandQuery = "SELECT [BrandId], [BrandName], [BRANDCODE], [PARENTBRANDCODE], [TYPE], [PCL], [STATUS], [STAMP], [CreateBy], [UpdatedBy], [BRANDTYPE] FROM [dbo].[BRAND]";
        private readonly DbConnectionInfo _dbConnectionInfo;

        public BrandDAL(DbConnectionInfo dbConnectionInfo)
        {
            _dbConnectionInfo = dbConnectionInfo;
        }

        /// <summary>
        /// The where text must begin with a space, or be empty, because it is joined straight onto
        /// BrandQuery before ORDER BY.
        /// </summary>
        private Task<FunctionResponse> List(ConnectingUser conUser, string where, object param = null)
        {
            return _dbConnectionInfo.getList<BrandDto>(conUser, BrandQuery + where + " ORDER BY [BrandName]", param);
        }

        public Task<FunctionResponse> getBrandList(ConnectingUser conUser)
        {
            return List(conUser, "");
        }

        public Task<FunctionResponse> getBrandCategoryList(ConnectingUser conUser)
        {
            return List(conUser, " WHERE [TYPE] = 'Category'");
        }

        /// <summary>
        /// The rows of the level { TYPE } that a new row can hang under.
        /// </summary>
        public Task<FunctionResponse> getBrandParentList(ConnectingUser conUser, object queryObj)
        {
            // Returns every row whose TYPE equals the TYPE value in the body. The body is read
            // through RequestBody.Value.
            return List(conUser, " WHERE [TYPE] = @TYPE", new { TYPE = RequestBody.Value(queryObj, "TYPE") });
        }

        /// <summary>
        /// The rows one level under { PARENTBRANDCODE }.
        /// </summary>
        public Task<FunctionResponse> getBrandLevelList(ConnectingUser conUser, object queryObj)
        {
            // Only the direct children match. Rows two levels down have a different
            // PARENTBRANDCODE and are not returned.
            return List(conUser, " WHERE [PARENTBRANDCODE] = @PARENTBRANDCODE", new { PARENTBRANDCODE = RequestBody.Value(queryObj, "PARENTBRANDCODE") });
        }

        public Task<FunctionResponse> getBrand(ConnectingUser conUser, object queryObj)
        {
            return _dbConnectionInfo.Run(conUser, async con =>
            {
                // A body without a BrandId that matches a row gives "Brand not found" rather than
                // an empty result.
                var brand = await con.QueryFirstOrDefaultAsync<BrandDto>(BrandQuery + " WHERE [BrandId] = @BrandId", new { BrandId = RequestBody.Value(queryObj, "BrandId") });
                if (brand == null)
                    return new FunctionResponse { status = "error", result = "Brand not found" };
                return new FunctionResponse { status = "ok", result = brand };
            });
        }

        public Task<FunctionResponse> getBrandPagedList(ConnectingUser conUser, int currentPage, int maxResultCount, string sort, string filters)
        {
            return _dbConnectionInfo.getPagedList(conUser, BrandQuery, currentPage, maxResultCount, sort, filters, "BrandName");
        }

        /// <summary>
        /// The brands of the central database.
        /// </summary>
        public Task<FunctionResponse> getBrandForCentralReport(ConnectingUser conUser, int currentPage, int maxResultCount, string sort, string filters)
        {
            // The new ConnectingUser copies only user and switches the connection string to the
            // central one. Every other member of conUser is left at its default.
            var central = new ConnectingUser { user = conUser.user, userConnectionString = conUser.CentralConnectionString };
            return _dbConnectionInfo.getPagedList(central, BrandQuery, currentPage, maxResultCount, sort, filters, "BrandName");
        }

        public Task<FunctionResponse> saveBrand(ConnectingUser conUser, FunctionRequest<BrandDto> param)
        {
            return _dbConnectionInfo.SaveStamped(conUser, param, "[dbo].[BRAND]", "BrandId", "Brand");
        }

        /// <summary>
        /// Every row as an IEnumerable&lt;BrandHierachy&gt;, for the brand tree.
        /// </summary>
        public Task<FunctionResponse> GetBrandGroup(ConnectingUser conUser)
        {
            // This query uses its own column list instead of BrandQuery. STATUS is cast to
            // VARCHAR(10) and CreateBy is aliased to CreatedBy, so Dapper's name matching fills
            // the BrandHierachy members of those names.
            return _dbConnectionInfo.Run(conUser, async con => new FunctionResponse
            {
                status = "ok",
                result = await con.QueryAsync<BrandHierachy>("SELECT [BrandId], [BrandName], [BRANDCODE], [PARENTBRANDCODE], [TYPE], [PCL], CAST([STATUS] AS VARCHAR(10)) AS [STATUS], [STAMP], [CreateBy] AS [CreatedBy], [UpdatedBy] FROM [dbo].[BRAND] ORDER BY [BrandName]"),
            });
        }

        public Task<FunctionResponse> getBrandData(ConnectingUser conUser, string parentBrandCode)
        {
            // Same filter as getBrandLevelList, but the parent code comes in as a plain string
            // instead of a request body.
            return List(conUser, " WHERE [PARENTBRANDCODE] = @parentBrandCode", new { parentBrandCode });
        }

        public Task<FunctionResponse> getVerticalData(ConnectingUser conUser, string parentBrandCode)
        {
            // Narrows the children of parentBrandCode to those whose TYPE is 'VERTICAL'.
            return List(conUser, " WHERE [PARENTBRANDCODE] = @parentBrandCode AND [TYPE] = 'VERTICAL'", new { parentBrandCode });
        }

        public Task<FunctionResponse> getDivisionData(ConnectingUser conUser)
        {
            // The 'DIVISION' rows are read without any parent filter.
            return List(conUser, " WHERE [TYPE] = 'DIVISION'");
        }
    }
}
