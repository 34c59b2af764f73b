/*
 * Imports a product list uploaded as a CSV file into the MENUITEM hierarchy. The upload is saved
 * through the file service and parsed row by row, and each row is mapped to a MenuitemExcelClass
 * by header name. The mapped rows are inserted into MENUITEM_EXCEL_DUMP, then ImportItem builds
 * the tree from that table in a fixed order: divisions under 'MI' (level 1), verticals under
 * divisions, product brands under verticals, and finally items (TYPE 'A') under brands. Each level
 * finds its parent by querying MENUITEM for the rows the previous step stored. All database work
 * uses the connecting user's connection string, so the import goes to that user's database.
 */
using ClosedXML.Excel;
using Application.Service.FileService;
using Newtonsoft.Json;
using OfficeOpenXml;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Dapper;
using static OfficeOpenXml.ExcelErrorValue;
using Microsoft.AspNetCore.Authorization;
using ImsPosLibraryCore.DataAccessLayer;
using ImsPosLibraryCore.Models;
using ERPServer.Options;
using ImsPosLibraryCore.BusinessModels;
using ERPServer.Models;
using ERPServer.Models.DataTables;

namespace ERPServer.Controllers
{
    /// <summary>
    /// HTTP controller for the menu-item import; the per-level steps are public methods that take
    /// an open-or-closed SqlConnection and report success through FunctionResponse.status rather
    /// than by throwing.
    /// </summary>
    public class ImportMenuitemController : Controller
    {
        JsonSerializerSettings _serializerSettings;
        private readonly IFileService _fileServices;
        /// <summary>
        /// Supplies the ConnectingUser for the current request; its userConnectionString selects
        /// the database for every query in this class, and the user object itself is handed to
        /// SaveAll.
        /// </summary>
        AppState _appState { get; }

        /// <summary>
        /// Both dependencies come from dependency injection; the file service stores uploads and
        /// resolves their paths on disk.
        /// </summary>
        public ImportMenuitemController(IFileService saCon, AppState appState)
        {
            _fileServices = saCon;
            _appState = appState;
            _serializerSettings = new JsonSerializerSettings
            {
                Formatting = Formatting.Indented
            };
        }

        /// <summary>
        /// Authorized POST endpoint that reads multipart form files and writes no response body;
        /// failures surface only as exceptions rethrown out of the action.
        /// </summary>
        [HttpPost]
        [Authorize]
        [Route("api/SaveImportMenuitemFile")]
        public async Task SaveImportMenuItemFile()
        {
            try
            {
                var Model1 = "";
                var Model2 = "";
                var filename = string.Empty;
                var doc = HttpContext.Request.Form.Files;
                // Read once here and used for both the dump insert and the final query; ImportItem
                // and each level step look the user up again from the same request.
                ConnectingUser obj = _appState.GetConnectingUser(base.Request);
                // Only the first uploaded file is used; when no file is sent, filename stays empty
                // and the path below is resolved from an empty name.
                if (doc.Any())
                {
                    var file = doc[0];
                    // Save returns the stored file's name, which getRelativePath then turns into
                    // the path that both the extension check and the reader use.
                    filename = _fileServices.Save(file);
                }

                string saveFilePath = _fileServices.getRelativePath("", filename);

                var excelfilepath = Path.Join(saveFilePath);
                var existingFile = new FileInfo(excelfilepath);


                try
                {
                    DataTable Dt = new DataTable();
                    // The extension picks the parser; it is lowercased before comparison, so
                    // "DATA.CSV" takes the CSV branch as well.
                    var ext = Path.GetExtension(saveFilePath);
                    #region .Csv

                    if (ext.ToLower() == ".csv")
                    {
                        // An empty file makes ReadLine return null, so the Split on the header
                        // line throws and the request fails before any row is read.
                        StreamReader SR = new StreamReader(saveFilePath);
                        // The header line is split on plain commas, and every header word becomes
                        // a column; the mapping below reads columns by these exact texts, such as
                        // "Item name" or "Repack Conversion(in Grams)", so the file's headers must
                        // carry those names.
                        string[] Headers = SR.ReadLine().Split(',');
                        foreach (string headerWord in Headers)
                        {
                            Dt.Columns.Add(headerWord);
                        }
                        while (!SR.EndOfStream)
                        {
                            // Splits only on commas followed by an even number of double quotes up
                            // to the end of the line, so quoted commas survive: for a,"b,c",d the
                            // comma inside the quotes sees one quote after it (odd) and is
                            // skipped, giving a, "b,c", d. The quote characters stay in the
                            // values.
                            string[] Rows = Regex.Split(SR.ReadLine(), ",(?=(?:[^\"]*\"[^\"]*\")*[^\"]*$)");

                            DataRow Dr = Dt.NewRow();
                            // Copies exactly as many fields as there are headers; a data line with
                            // fewer fields throws IndexOutOfRangeException, and extra trailing
                            // fields are ignored.
                            for (int i = 0; i < Headers.Length; i++)
                            {
                                Dr[i] = Rows[i];
                            }
                            Dt.Rows.Add(Dr);
                        }
                        // Holds one mapped object per data row, in file order; this whole list is
                        // inserted in a single Execute call below.
                        List<MenuitemExcelClass> companyTypeDetails = new List<MenuitemExcelClass>();
                        foreach (DataRow dr in Dt.Rows)
                        {
                            try
                            {
                                // Every field except PurNet and Selling is kept as text. Those two
                                // go through Convert.ToDecimal using the current culture, so a
                                // blank or non-numeric "Pur net" or "Selling" cell throws
                                // FormatException, and a column missing from the header throws
                                // when the row is indexed by name.
                                companyTypeDetails.Add(new MenuitemExcelClass
                                {
                                    ProductsBrands = dr["PRODUCTS BRANDS"].ToString(),
                                    Vertical = dr["VERTICAL"].ToString(),
                                    Divisions = dr["DIVISIONS"].ToString(),
                                    ItemName = dr["Item name"].ToString(),
                                    UnicodeItemName = dr["Unicode Item Name"].ToString(),
                                    Manufacturer = dr["Manufacturer"].ToString(),
                                    ItemAlias = dr["Item alias"].ToString(),
                                    ProductType = dr["Product type"].ToString(),
                                    Phone = dr["Phone"].ToString(),
                                    Weighable = dr["Weighable"].ToString(),
                                    Discount = dr["Discount"].ToString(),
                                    Status = dr["Status"].ToString(),
                                    ItemShortName = dr["Item Short Name"].ToString(),
                                    LandingCost = dr["Landing cost"].ToString(),
                                    MRP = dr["MRP"].ToString(),
                                    PurNet = Convert.ToDecimal(dr["Pur net"].ToString()),
                                    PackedPrice = dr["Packed price"].ToString(),
                                    Selling = Convert.ToDecimal(dr["Selling"].ToString()),
                                    ISBN = dr["ISBN"].ToString(),
                                    Yop = dr["Yop"].ToString(),
                                    Author = dr["Author"].ToString(),
                                    TotalPages = dr["Total pages"].ToString(),
                                    ExpiryDate = dr["Expiry Date Format"].ToString(),
                                    ShowOnlineStore = dr["Show online store"].ToString(),
                                    BEM = dr["BEM %"].ToString(),
                                    GSTRate = dr["GST Rate"].ToString(),
                                    HSNCode = dr["HSN Code"].ToString(),
                                    PurchaseAbatement = dr["Purchase Abatement"].ToString(),
                                    SalesAbatement = dr["Sales Abatement"].ToString(),
                                    PurchaseGSTOn = dr["Purchase GST On"].ToString(),
                                    SalesGSTOn = dr["Sales GST On"].ToString(),
                                    IsExempted = dr["Is Exempted"].ToString(),
                                    TaxType = dr["Tax Type"].ToString(),
                                    ImageUpload = dr["Image Upload"].ToString(),
                                    ItemOpenType = dr["Item Open Type"].ToString(),
                                    Weight = dr["Weight"].ToString(),
                                    Supplier = dr["Supplier"].ToString(),
                                    StorePickUp = dr["Store Pickup"].ToString(),
                                    InclusiveOfTax = dr["Inclusive of tax"].ToString(),
                                    BatchExpiry = dr["Batch/Expiry"].ToString(),
                                    MfgDate = dr["Mfg Date"].ToString(),
                                    DigitsAfterDecimal = dr["Digits after decimal"].ToString(),
                                    ItemPreparation = dr["Item Preparation Status"].ToString(),
                                    RepackConvers = dr["Repack Conversion(in Grams)"].ToString(),
                                    Description = dr["Description"].ToString(),
                                    BaseUOMVolume = dr["Base UOM Volume"].ToString(),
                                    BaseUOM = dr["Base UOM"].ToString(),
                                    SubUOMVolume = dr["Sub UOM Volume"].ToString(),
                                    SubUOM = dr["Sub UOM"].ToString(),
                                });
                            }
                            catch (Exception)
                            {
                                // Rethrows unchanged, so one bad row aborts the whole request
                                // before anything is written to the dump table.
                                throw;
                            }
                        }


                        try
                        {
                            // The dump rows are written into the connecting user's database, the
                            // same one ImportItem later reads.
                            using (SqlConnection ctx = new SqlConnection(obj.userConnectionString))
                            {
                                // MCODE is filled from @ItemAlias, the same value as ItemAlias,
                                // and EntryDate comes from the database server's clock through
                                // getdate(), not from the file.
                                var temptablesave = @"INSERT INTO MENUITEM_EXCEL_DUMP([MCODE],[EntryDate],[ProductsBrands],[Vertical],[Divisions],[ItemName],[UnicodeItemName],[Manufacturer],[ItemAlias],[ProductType],[Phone],[Weighable],[Discount],[Status],[ItemShortName],[LandingCost],[MRP],[PurNet],[PackedPrice],[Selling],[ISBN],[Yop],[Author],[TotalPages],[ExpiryDate],[ShowOnlineStore],[BEM],[GSTRate],[HSNCode],[PurchaseAbatement],[SalesAbatement],[PurchaseGSTOn],[SalesGSTOn],[IsExempted],[TaxType],[ImageUpload],[ItemOpenType],[Weight],[Supplier],[StorePickUp],[InclusiveOfTax],[BatchExpiry],[MfgDate],[DigitsAfterDecimal],[ItemPreparation],[RepackConvers],[Description],[BaseUOMVolume],[BaseUOM],[SubUOMVolume],[SubUOM]) VALUES(@ItemAlias,getdate(),@ProductsBrands
	                   ,@Vertical,@Divisions,@ItemName,@UnicodeItemName,@Manufacturer,@ItemAlias,@ProductType,@Phone,@Weighable
	                   ,@Discount,@Status,@ItemShortName,@LandingCost,@MRP,@PurNet,@PackedPrice,@Selling,@ISBN,@Yop,@Author,@TotalPages
	                   ,@ExpiryDate,@ShowOnlineStore,@BEM,@GSTRate,@HSNCode,@PurchaseAbatement,@SalesAbatement,@PurchaseGSTOn,@SalesGSTOn
	                   ,@IsExempted,@TaxType,@ImageUpload,@ItemOpenType,@Weight,@Supplier,@StorePickUp,@InclusiveOfTax,@BatchExpiry,@MfgDate
	                   ,@DigitsAfterDecimal,@ItemPreparation,@RepackConvers,@Description,@BaseUOMVolume,@BaseUOM,@SubUOMVolume,@SubUOM)";
                                // Given a list, Dapper runs the INSERT once per element and binds
                                // each parameter from the property of the same name. The returned
                                // count is the total number of rows affected.
                                int save = ctx.Execute(temptablesave, companyTypeDetails);
                                // Runs only after the insert has finished, because every level
                                // step selects its input from MENUITEM_EXCEL_DUMP; the steps read
                                // the whole table, not just the rows added by this request.
                                ImportItem();
                                FunctionResponse functionResponse = new FunctionResponse();
                            }

                        }
                        catch (Exception)
                        {
                            // Errors from the insert or from the import propagate out of the
                            // action unchanged.
                            throw;
                        }
                    }
                    #endregion

                    #region Xlsx
                    if (ext.ToLower() == ".xlsx")
                    {
                        using (var package = new ExcelPackage(existingFile))
                        {
                            StringBuilder sb = new StringBuilder();
                            var workSheet = package.Workbook.Worksheets[1];
                            var noOfRow = workSheet.Dimension.Rows;
                            var noOfCol = workSheet.Dimension.Columns;
                            bool bHeaderRow = true;

                            for (int rowIterator = 1; rowIterator <= noOfRow; rowIterator++)
                            {
                                for (int colIterator = 1; colIterator <= noOfCol; colIterator++)
                                {
                                    if (bHeaderRow)
                                    {
                                        sb.Append(workSheet.Cells[rowIterator, colIterator].Value.ToString() + "\t");
                                    }
                                    else
                                    {
                                        sb.Append(workSheet.Cells[rowIterator, colIterator].Value.ToString() + "\t");
                                    }
                                }
                            }
                        }
                        using (var package = new ExcelPackage())
                        {

                        }
                    }
                    #endregion

                }
                catch (Exception)
                {
                    throw;
                }
                using (SqlConnection con = new SqlConnection(obj.userConnectionString))
                {
                    string qry2 = @" select * from MENUITEM_EXCEL_DUMP";
                    var searchResult = await con.QueryAsync<MenuitemExcelClass>(qry2);
                    if (searchResult != null)
                    {
                        foreach (var item in searchResult)
                        {
                        }
                    }

                }


            }
            catch (Exception ex)
            {
                throw;
            }
        }
        /// <summary>
        /// Runs the four hierarchy steps on one connection, in dependency order. When a step
        /// returns status "error", the remaining steps are skipped; because this method returns
        /// void, that status and its message do not reach the upload action, which sees only
        /// exceptions.
        /// </summary>
        public void ImportItem()
        {
            var obj = _appState.GetConnectingUser(base.Request);
            try
            {
                // The connection is never opened here; Dapper opens a closed connection for each
                // call and closes it afterwards, so the steps share a connection string rather
                // than a session.
                using (SqlConnection sqlcon = new SqlConnection(obj.userConnectionString))
                {
                    FunctionResponse functionResponse = new FunctionResponse();

                    // Divisions must exist first, because LabelTwoSubGroup finds each vertical's
                    // parent as a division directly under 'MI'.
                    functionResponse = SaveMainGroup(sqlcon);
                    if (functionResponse.status == "error")
                    {
                        return;
                    }
                    // Verticals come next; LabelThreeSubGroup looks up each brand's parent as a
                    // vertical joined to its division by name.
                    functionResponse = LabelTwoSubGroup(sqlcon);
                    if (functionResponse.status == "error")
                    {
                        return;
                    }
                    // Brand groups must be in place before items, since SaveItem places each item
                    // under the group found by the brand, vertical and division names together.
                    functionResponse = LabelThreeSubGroup(sqlcon);
                    if (functionResponse.status == "error")
                    {
                        return;
                    }
                    // Items are saved last. An "error" here means that either a parent group
                    // lookup failed or an exception was caught inside SaveItem.
                    functionResponse = SaveItem(sqlcon);
                    if (functionResponse.status == "error")
                    {
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                throw;
            }
        }



        void saveTomenuitemFromTemtable(string connes, string user)
        {
            using (SqlConnection sqlcon = new SqlConnection(connes))
            {
                // Fetch records from the MENUITEM_EXCEL_DUMP table
                var itemDetailsList = sqlcon.Query<MenuitemExcelClass>("SELECT * FROM MENUITEM_EXCEL_DUMP").ToList();

                foreach (var menuitem in itemDetailsList)
                {
                    var MainGroup = sqlcon.ExecuteScalar<string>("SELECT DESCA FROM MENUITEM WHERE DESCA LIKE @Divisions AND PARENT LIKE 'MI'", new { menuitem.Divisions });
                    if (string.IsNullOrEmpty(MainGroup) && !string.IsNullOrEmpty(menuitem.Divisions))
                    {
                        Product product = new Product
                        {
                            DESCA = menuitem.Divisions,
                            PARENT = "MI",
                            LEVELS = 1,
                            TYPE = "G",
                            PATH = "PRODUCTS" + "\\" + menuitem.Divisions
                        };
                        ProductSaveAndUpdate saveAndUpdate = new ProductSaveAndUpdate
                        {
                            product = product
                        };
                        saveAndUpdate.ConnString = connes;
                    }
                    var MainGroupCode = sqlcon.ExecuteScalar<string>("select mcode from menuitem where desca like @Divisions AND PARENT LIKE 'MI'", new { menuitem.Divisions });

                    var IsVerticalExist = sqlcon.ExecuteScalar<string>("SELECT DESCA FROM MENUITEM WHERE DESCA LIKE @Vertical AND PARENT LIKE @MainGroupCode", new { menuitem.Vertical, MainGroupCode });
                    if (string.IsNullOrEmpty(IsVerticalExist) && !string.IsNullOrEmpty(menuitem.Vertical))
                    {
                        Product product = new Product
                        {
                            DESCA = menuitem.Vertical,
                            PARENT = MainGroupCode,
                            LEVELS = 2,
                            TYPE = "G",
                        };
                        ProductSaveAndUpdate saveAndUpdate = new ProductSaveAndUpdate
                        {
                            product = product
                        };
                        saveAndUpdate.ConnString = connes;
                    }
                    var VerticalCode = sqlcon.ExecuteScalar<string>("select mcode from menuitem where desca like @Vertical AND PARENT LIKE @MainGroupCode", new { menuitem.Vertical, MainGroupCode });



                    var IsSub3GroupExist = sqlcon.ExecuteScalar<string>("SELECT DESCA FROM MENUITEM WHERE DESCA LIKE @ProductsBrands AND PARENT LIKE @VerticalCode", new { menuitem.ProductsBrands, VerticalCode });
                    if (string.IsNullOrEmpty(IsSub3GroupExist) && !string.IsNullOrEmpty(menuitem.ProductsBrands))
                    {
                        Product product = new Product
                        {
                            DESCA = menuitem.ProductsBrands,
                            PARENT = VerticalCode,
                            LEVELS = 3,
                            TYPE = "G",
                        };
                        ProductSaveAndUpdate saveAndUpdate = new ProductSaveAndUpdate
                        {
                            product = product
                        };
                        saveAndUpdate.ConnString = connes;

                    }
                    var SubGroup3Code = sqlcon.ExecuteScalar<string>("select mcode from menuitem where desca like @ProductsBrands AND PARENT LIKE @VerticalCode", new { menuitem.ProductsBrands, VerticalCode });

                    var IsItemExist = sqlcon.ExecuteScalar<string>("SELECT DESCA FROM MENUITEM WHERE MENUCODE LIKE @ItemAlias AND PARENT LIKE @SubGroup3Code", new { menuitem.ItemAlias, SubGroup3Code });
                    if (string.IsNullOrEmpty(IsItemExist) && !string.IsNullOrEmpty(menuitem.ItemAlias))
                    {
                        Product product = new Product
                        {

                            MENUCODE = menuitem.ItemAlias,
                            DESCA = menuitem.ItemName,
                            TYPE = "A",
                            PARENT = SubGroup3Code,
                            MGROUP = MainGroupCode,
                            LEVELS = 4,
                            PTYPE = 0,
                            RATE_A = menuitem.Selling,
                            BASEUNIT = menuitem.BaseUOM,
                            ALTUNIT = menuitem.SubUOM,
                            NWEIGHT = string.IsNullOrEmpty(menuitem.Weight) ? null : Convert.ToDecimal(menuitem.Weight),
                            VAT = 1,
                            PRATE_A = menuitem.PurNet
                        };
                        ProductSaveAndUpdate saveAndUpdate = new ProductSaveAndUpdate
                        {
                            product = product
                        };
                        saveAndUpdate.ConnString = connes;
                    }



                }
            }
        }

        /// <summary>
        /// Creates a level-1 group under 'MI' for each distinct Divisions value in the dump that
        /// has no group of that exact name yet. Any exception is caught and returned as status
        /// "error" carrying the innermost exception's message.
        /// </summary>
        public FunctionResponse SaveMainGroup(SqlConnection sqlcon)
        {
            // The connecting user is passed to SaveAll for each new group.
            var obj = _appState.GetConnectingUser(base.Request);
            try
            {
                // Fetch records from the MENUITEM_EXCEL_DUMP table
                var itemDetailsList = sqlcon.Query<MenuitemExcelClass>("select DISTINCT DIVISIONS  FROM MENUITEM_EXCEL_DUMP").ToList();

                // Next free FCODE among the children of 'MI', or 1 when there are none because of
                // ISNULL: with existing FCODEs 3 and 7, the first new division gets 8. It is read
                // once, before the loop, and then advanced locally.
                int nextFcode = sqlcon.ExecuteScalar<int>("SELECT ISNULL(MAX(FCODE), 0) + 1 FROM MENUITEM WHERE PARENT = 'MI'");

                foreach (var menuitem in itemDetailsList)
                {
                    // Existence is checked by exact DESCA equality with PARENT 'MI', so a division
                    // that already exists is skipped and keeps its codes.
                    string mainGroup = "select MCODE from menuitem where desca = @Divisions AND PARENT = 'MI'";
                    var IsMainGroupExist = sqlcon.ExecuteScalar<string>(mainGroup, new { menuitem.Divisions });

                    if (string.IsNullOrEmpty(IsMainGroupExist))
                    {
                        // The new group uses the sequence number as both MENUCODE and FCODE, and
                        // its PATH is "PRODUCTS\" followed by the division name; level-2 and
                        // level-3 groups extend this PATH.
                        Product product = new Product
                        {
                            DESCA = menuitem.Divisions,
                            PARENT = "MI",
                            LEVELS = 1,
                            TYPE = "G",
                            PATH = "PRODUCTS" + "\\" + menuitem.Divisions,
                            MENUCODE = nextFcode.ToString(),
                            FCODE = nextFcode
                        };
                        ProductSaveAndUpdate saveAndUpdate = new ProductSaveAndUpdate { product = product };

                        // The later steps find this group by querying MENUITEM, so they depend on
                        // SaveAll having stored it before this method returns.
                        saveAndUpdate.SaveAll(obj);

                        // Advanced only when a group is created, so new divisions get consecutive
                        // numbers: with the start at 8, two new divisions receive 8 and 9.
                        nextFcode++;
                    }
                }

                return new FunctionResponse { status = "ok" };
            }
            catch (Exception ex)
            {
                // GetBaseException returns the innermost exception, so the message names the
                // underlying cause rather than a wrapper.
                return new FunctionResponse { status = "error", result = ex.GetBaseException().Message };
            }
        }
        //2ND LABEL
        public FunctionResponse LabelTwoSubGroup(SqlConnection sqlcon)
        {
            // For each distinct non-null (Vertical, Divisions) pair, creates a group under the
            // division unless a menu item named Vertical already sits under a parent named
            // Divisions.
            var obj = _appState.GetConnectingUser(base.Request);
            try
            {
                const string queryMenuitems = @"select DISTINCT  VERTICAL, DIVISIONS  from  MENUITEM_EXCEL_DUMP  WHERE VERTICAL  IS NOT NULL AND DIVISIONS IS NOT NULL";
                var itemDetailsList = sqlcon.Query<MenuitemExcelClass>(queryMenuitems).ToList();

                foreach (var menuitem in itemDetailsList)
                {
                    // Existence is checked by names through a self-join of child to parent, so the
                    // same vertical name under two different divisions produces two separate
                    // groups.
                    string Subgroup2 = "select M.mcode from menuitem M JOIN MENUITEM P ON M.PARENT = P.MCODE where M.desca = @Vertical and P.DESCA = @Divisions";
                    var IssubGroup2Exist = sqlcon.ExecuteScalar<string>(Subgroup2, new { menuitem.Vertical, menuitem.Divisions });

                    if (string.IsNullOrEmpty(IssubGroup2Exist))
                    {
                        // The parent is the division directly under 'MI'. Dapper binds @Divisions
                        // from the MenuitemExcelClass row; if no such division exists, parentNode
                        // is null, and the property reads below throw, which the catch turns into
                        // status "error".
                        var parentQuery = "SELECT MCODE, MGROUP, LEVELS, PATH, FCODE FROM MENUITEM WHERE DESCA = @Divisions AND PARENT = 'MI'";
                        var parentNode = sqlcon.Query<ERPServer.Models.TMenuitem>(parentQuery, menuitem).FirstOrDefault();

                        // The child takes MGROUP and FCODE from its division. The pre-increment
                        // changes only the fetched copy and yields one level deeper (division
                        // level 1 gives vertical level 2), and PATH extends the parent's, for
                        // example "PRODUCTS\Foods" becomes "PRODUCTS\Foods\Snacks".
                        Product product = new Product
                        {
                            DESCA = menuitem.Vertical,
                            PARENT = parentNode.MCODE,
                            MGROUP = parentNode.MGROUP,
                            LEVELS = ++parentNode.LEVELS,
                            FCODE = parentNode.FCODE,
                            TYPE = "G",
                            PATH = parentNode.PATH + "\\" + menuitem.Vertical
                        };

                        ProductSaveAndUpdate saveAndUpdate = new ProductSaveAndUpdate { product = product };
                        // Stored with the same connecting user as the divisions;
                        // LabelThreeSubGroup finds these groups by joining them to their division
                        // by name.
                        saveAndUpdate.SaveAll(obj);
                    }
                }
                return new FunctionResponse { status = "ok" };
            }
            catch (Exception ex)
            {
                return new FunctionResponse { status = "error", result = ex.GetBaseException().Message };
            }

        }
        //3RD LABEL
        public FunctionResponse LabelThreeSubGroup(SqlConnection sqlcon)
        {
            // For each distinct (ProductsBrands, Vertical, Divisions) triple with all three
            // non-null, creates a brand group under the matching vertical unless that
            // brand-vertical-division chain already exists by name.
            var obj = _appState.GetConnectingUser(base.Request);
            try
            {
                const string queryMenuitems = @"select DISTINCT ProductsBrands , VERTICAL, DIVISIONS   from MENUITEM_EXCEL_DUMP   WHERE DIVISIONS IS NOT NULL AND VERTICAL IS NOT NULL AND ProductsBrands IS NOT NULL";
                var itemDetailsList = sqlcon.Query<MenuitemExcelClass>(queryMenuitems).ToList();


                foreach (var menuitem in itemDetailsList)
                {
                    // A three-way self-join walks brand to vertical to division by DESCA, so a
                    // brand counts as existing only under that exact vertical and division pair.
                    string sub3Group = "select MC.mcode from menuitem SC JOIN MENUITEM MC  ON SC.PARENT = MC.MCODE JOIN MENUITEM MG ON MC.PARENT = MG.MCODE where SC.desca = @ProductsBrands and MC.DESCA = @Vertical AND MG.DESCA = @Divisions";
                    var SubGroup3Exist = sqlcon.ExecuteScalar<string>(sub3Group, new { menuitem.ProductsBrands, menuitem.Vertical, menuitem.Divisions });
                    if (string.IsNullOrEmpty(SubGroup3Exist))
                    {
                        // Finds the vertical whose parent is the named division; if none matches,
                        // the null result makes the property reads below throw, and the catch
                        // reports status "error".
                        var parentQueryVertical = "SELECT MC.MCODE, MC.MGROUP, MC.LEVELS, MC.PATH, MC.FCODE FROM MENUITEM MC JOIN MENUITEM MG ON MC.PARENT = MG.MCODE WHERE MC.DESCA = @Vertical AND MG.DESCA = @Divisions";
                        var parentNodeVertical = sqlcon.Query<ERPServer.Models.TMenuitem>(parentQueryVertical, menuitem).FirstOrDefault();

                        // The NOT NULL filter in the query guarantees ProductsBrands here. As with
                        // verticals, MGROUP and FCODE are inherited and LEVELS is the parent's
                        // plus one, so a level-2 vertical yields a level-3 brand.
                        Product product = new Product
                        {
                            DESCA = menuitem.ProductsBrands.ToString(),
                            PARENT = parentNodeVertical.MCODE,
                            FCODE = parentNodeVertical.FCODE,
                            MGROUP = parentNodeVertical.MGROUP,
                            LEVELS = ++parentNodeVertical.LEVELS,
                            TYPE = "G",
                            PATH = parentNodeVertical.PATH + "\\" + menuitem.ProductsBrands
                        };
                        ProductSaveAndUpdate saveAndUpdate = new ProductSaveAndUpdate { product = product };
                        saveAndUpdate.SaveAll(obj);
                    }
                }
                return new FunctionResponse { status = "ok" };
            }
            catch (Exception ex)
            {
                return new FunctionResponse { status = "error", result = ex.GetBaseException().Message };
            }

        }


        /// <summary>
        /// Creates one item (TYPE "A") for each distinct dump row with a non-null division and item
        /// name, placing it under the brand group found through the brand, vertical and division
        /// names. Unlike the group steps, it makes no existence check before saving.
        /// </summary>
        public FunctionResponse SaveItem(SqlConnection sqlconn)
        {
            // Items are stored with the connecting user, like the groups.
            var obj = _appState.GetConnectingUser(base.Request);
            try
            {
                // ProductsBrands and Vertical are not filtered here, so a row missing either has
                // no matching parent group below.
                var itemDetailsList = sqlconn.Query<MenuitemExcelClass>("SELECT DISTINCT ProductsBrands, VERTICAL, DIVISIONS, ItemAlias, ItemName from  MENUITEM_EXCEL_DUMP  WHERE  DIVISIONS IS NOT NULL  AND ItemName IS NOT NULL").ToList();
                string connectionString = "SELECT [Main Group] AS MainGroup, [Main Category] AS MainCategory, [Sub Category] AS SubCategory, [Super Category] AS SuperCategory, [Item Code] AS ItemCode, [Item Description] as ItemDescription, [Barcode], [Colour], [Size], [Materials], [Gender], [Season], Measurement, Qty, [P-Rate] AS PRate, [Ex-Rate] AS ExRate, MRP, MCAT, VAT  FROM [Sheet1$] WHERE [Main Group] IS NOT NULL AND[Item Description] IS NOT NULL";
                var Temptable = "select DIVISIONS,Vertical,ProductsBrands,ItemAlias,ISBN,MRP from MENUITEM_EXCEL_DUMP  where Divisions is not null AND ItemName is not null";
                var itemDetailsList1 = sqlconn.Query<MenuitemExcelClass>(Temptable).ToList(); //MENUITEM_EXCEL_DUMP
                var itemvalues = sqlconn.Query<MenuitemExcelClass>("select DISTINCT ItemAlias  from MENUITEM_EXCEL_DUMP ").ToList();

                foreach (var itemDetail in itemDetailsList)
                {

                    var parentQuery = @"SELECT SS.MCODE, SS.MGROUP, SS.LEVELS, SS.PATH, SS.FCODE FROM MENUITEM SS WHERE SS.TYPE = 'G' AND SS.PATH = @Parent";
                    // The parent is a 'G' group named ProductsBrands whose parent is named
                    // Vertical and whose grandparent is named Divisions, which is the chain built
                    // by the three group steps.
                    parentQuery = "SELECT SC.MCODE, SC.MGROUP, SC.LEVELS, SC.PATH, SC.FCODE FROM MENUITEM SC JOIN MENUITEM MC ON SC.PARENT = MC.MCODE JOIN MENUITEM MG ON MC.PARENT = MG.MCODE WHERE SC.TYPE = 'G' AND SC.DESCA = @ProductsBrands AND MC.DESCA = @Vertical AND MG.DESCA = @Divisions";
                    var parentNodes = sqlconn.Query<ERPServer.Models.TMenuitem>(parentQuery, itemDetail).FirstOrDefault();
                    // Stops at the first row without a parent and reports "error" with no message;
                    // items stored in earlier iterations are not undone by this method.
                    if (parentNodes == null)
                    {
                        return new FunctionResponse { status = "error" };
                    }

                    ProductSaveAndUpdate subFormSaveAndUpdate = new ProductSaveAndUpdate();
                    // The item code comes from ItemAlias and the description from ItemName. It
                    // inherits the brand's FCODE, sits one level below it (brand level 3 gives
                    // item level 4), and PATH appends the item name to the brand's path.
                    Product product = new Product
                    {
                        MENUCODE = itemDetail.ItemAlias,
                        DESCA = itemDetail.ItemName,
                        TYPE = "A",
                        PARENT = parentNodes.MCODE,
                        FCODE = parentNodes.FCODE,
                        LEVELS = ++parentNodes.LEVELS,
                        PATH = parentNodes.PATH + "\\" + itemDetail.ItemName,
                        PTYPE = 0,
                    };
                    subFormSaveAndUpdate.product = product;
                    subFormSaveAndUpdate.SaveAll(obj);

                    // SaveMCat receives a dynamic object whose only member, name, holds the row's
                    // Vertical value; it is called on the same ProductSaveAndUpdate that has just
                    // saved the item.
                    dynamic expObj = new ExpandoObject();
                    expObj.name = itemDetail.Vertical;

                    subFormSaveAndUpdate.SaveMCat(expObj);
                }
                // Reports "ok" only after every row has found its parent and been saved.
                return new FunctionResponse { status = "ok" };
            }
            catch (Exception ex)
            {
                return new FunctionResponse { status = "error", result = ex.GetBaseException().Message };
            }

        }

    }
}
