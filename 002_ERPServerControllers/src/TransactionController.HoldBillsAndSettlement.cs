/*
 * Exposes authorized HTTP endpoints for voucher printing and reprint captions, database backup and
 * restore, parking and recalling held bills, and loading or saving stock settlements and approval
 * transactions. Each action gets the caller from _appState.GetConnectingUser and uses that user's
 * connection string, so its queries run against the caller's own database. Voucher, settlement and
 * approval work is handed to TrnmainSaveAndLoad, while held bills are read and written directly
 * with Dapper against HOLDBILL_MAIN and HOLDBILL_SUB, keyed by SNO. Handled failures come back as
 * 400 responses whose body is a JSON-encoded message, and many successes return a JSON string that
 * is already serialized.
 */
using Dapper;
using ERPServer.DataAccess.DBContext;
using ERPServer.DataAccess.QueryHelper;
using ERPServer.Models;
using ERPServer.Models.DataTables;
using ERPServer.Options;
using ImsPosLibraryCore.BusinessModels;
using ImsPosLibraryCore.DataAccessLayer;
using ImsPosLibraryCore.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.SqlClient;
using System.Linq.Expressions;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web;

namespace ERPServer.Controllers
{
    public partial class TransactionController : Controller
    {
        /// <summary>
        /// Loads a saved voucher identified by the VCHRNO, DIVISION and PHISCALID values in the
        /// body and wraps it in a FunctionResponse with status ok.
        /// </summary>
        [HttpPost]
        [Authorize]
        [Route("api/getDataForPrint")]
        public IActionResult getDataForPrint([FromBody] object obj)
        {
            try
            {
                if (obj == null)
                {
                    // The message is itself serialized, so the body is a quoted JSON string rather
                    // than bare text.
                    return BadRequest((JsonConvert.SerializeObject("invalid parameter")));
                }
                // If the body is not a JObject, req is null, and a missing key makes GetValue
                // return null; either way the ToString calls below throw and the catch answers 400
                // with the exception message.
                JObject req = obj as JObject;
                var connectingUser = _appState.GetConnectingUser(Request);
                string con = connectingUser.userConnectionString;
                var salesDataAccess = new TrnmainSaveAndLoad() { ConnString = con };

                var result = salesDataAccess.getSavedVoucher((req.GetValue("VCHRNO")).ToString(), (req.GetValue("DIVISION")).ToString(), (req.GetValue("PHISCALID")).ToString());

                FunctionResponse _result = new FunctionResponse
                {
                    status = "ok",
                    result = result
                };

                // Ok is handed a finished string, so the output's shape comes from
                // _serializerSettings here rather than from the framework's JSON options.
                string res = JsonConvert.SerializeObject(_result, _serializerSettings);
                return Ok(res);
            }
            catch
            (Exception ex)
            {
                return BadRequest((JsonConvert.SerializeObject(ex.Message)));
            }

        }

        /// <summary>
        /// Asks the data layer for a reprint caption for the voucher and passes the user and
        /// REMARKS along. Unlike the other actions, any status other than error counts as success.
        /// </summary>
        [HttpPost]
        [Route("api/GetReprintCaption")]
        [Authorize]
        public IActionResult GetReprintCaption([FromBody] object obj)
        {
            try
            {
                if (obj == null)
                {
                    return BadRequest((JsonConvert.SerializeObject("invalid parameter")));
                }
                JObject req = obj as JObject;
                var connectingUser = _appState.GetConnectingUser(Request);
                string con = connectingUser.userConnectionString;
                var salesDataAccess = new TrnmainSaveAndLoad() { ConnString = con };
                FunctionResponse _result = salesDataAccess.GetReprintCaption((req.GetValue("VCHRNO")).ToString(), (req.GetValue("DIVISION")).ToString(), (req.GetValue("PHISCALID")).ToString(), connectingUser.user, (req.GetValue("REMARKS")).ToString());
                if (_result.status != "error")
                {
                    string res = JsonConvert.SerializeObject(_result, _serializerSettings);
                    return Ok(res);
                }
                else
                {
                    // On failure only the result payload goes back, not the whole
                    // FunctionResponse.
                    return BadRequest((JsonConvert.SerializeObject(_result.result)));
                }
            }
            catch
            (Exception ex)
            {
                return BadRequest((JsonConvert.SerializeObject(ex.Message)));
            }

        }


        /// <summary>
        /// Runs a database backup for the caller. There is no try/catch, so exceptions thrown by
        /// BackupRestore are not turned into a 400 here.
        /// </summary>
        [Route("api/Backup")]
        [Authorize]
        [HttpPost]
        public IActionResult Backup([FromBody] object obj)
        {
            var connectingUser = _appState.GetConnectingUser(Request);
            BackupRestore backupRestore = new BackupRestore(connectingUser);
            FunctionResponse fr = backupRestore.Backup(connectingUser);
            string res = JsonConvert.SerializeObject(fr);
            if (fr.status == "ok")
            {
                return Ok(res);
            }
            else
            {
                // On failure the whole FunctionResponse is serialized, status included.
                return BadRequest(JsonConvert.SerializeObject(fr));
            }
        }
        /// <summary>
        /// Works like Backup but replies in a different shape: success returns fr.result as it is,
        /// and failure returns only the serialized result.
        /// </summary>
        [Route("api/Restore")]
        [Authorize]
        [HttpPost]
        public IActionResult Restore([FromBody] object obj)
        {
            var connectingUser = _appState.GetConnectingUser(Request);
            BackupRestore backupRestore = new BackupRestore(connectingUser);
            FunctionResponse fr = backupRestore.Restore(connectingUser);
            string res = JsonConvert.SerializeObject(fr);
            if (fr.status == "ok")
            {
                return Ok(fr.result);
            }
            else
            {
                return BadRequest(JsonConvert.SerializeObject(fr.result));
            }
        }

        /// <summary>
        /// Parks a bill. Any existing header and lines with the same SNO are replaced by the posted
        /// header and its HOLDBILL_SUB lines, so saving one SNO twice overwrites the bill instead
        /// of duplicating it.
        /// </summary>
        [HttpPost]
        [Route("api/saveholdbill")]
        [Authorize]
        public async Task<IActionResult> saveHoldBill([FromBody] HOLDBILL_MAIN param)
        {
            try
            {
                var connectingUser = _appState.GetConnectingUser(Request);

                var con = connectingUser.userConnectionString;
                using SqlConnection conn = new(con);
                JsonSerializerSettings settings = new()
                {
                    NullValueHandling = NullValueHandling.Ignore
                };
                // The round trip drops null properties, so after deserialization those members
                // keep whatever HOLDBILL_MAIN's constructor or initializers set, and holdbillData
                // is a separate object from param.
                var paramSerialize = JsonConvert.SerializeObject(param, settings);
                HOLDBILL_MAIN holdbillData = JsonConvert.DeserializeObject<HOLDBILL_MAIN>(paramSerialize);
                string query = "SELECT * FROM HOLDBILL_MAIN  WHERE [SNO]=@SNO";
                // This lookup runs before OpenAsync and outside the transaction; Dapper opens a
                // closed connection for the call and closes it again afterwards.
                var result = await conn.QueryFirstOrDefaultAsync<HOLDBILL_MAIN>(query, new { holdbillData.SNO });
                await conn.OpenAsync();
                // BeginTransaction needs an open connection, which is why OpenAsync comes just
                // above.
                using var tran = conn.BeginTransaction();
                if (result != null)
                {
                    query = "DELETE FROM HOLDBILL_MAIN  WHERE [SNO]=@SNO";
                    query = query + " DELETE FROM HOLDBILL_SUB  WHERE [SNO]=@SNO";
                    await conn.ExecuteAsync(query, new { holdbillData.SNO }, tran);
                }
                query = "INSERT INTO [dbo].[HOLDBILL_MAIN]([SNO],[ENTRY_DATE],[PARAC],[BILL_AMOUNT],[USER],[COUNTER],[DISCAMT],[MANUAL_NO],[DISCPER],[TERMS],[DELIVERY_AT],[BROKER],[SUBTOTAL],MEMONO,SALESMAN,VOUT)VALUES(@SNO,@ENTRY_DATE,@PARAC,@BILL_AMOUNT,@USER,@COUNTER,@DISCAMT,@MANUAL_NO,@DISCPER,@TERMS,@DELIVERY_AT,@BROKER,@SUBTOTAL,@MEMONO,@SALESMAN,@VOUT)";
                // The header row is written before its lines, and the delete and inserts share
                // one transaction.
                await conn.ExecuteAsync(query, holdbillData, tran);
                query = "INSERT INTO [dbo].[HOLDBILL_SUB] ([ID],[SNO],[PRODUCT] ,[ENTRY_ID],[SUPP_REF_NAME],[SUPP_REF_CODE],[MRP],[OTHER_COST],[BARCODE],[TOTALQTY],[RATE],[DISC_PER] ,[DISC_AMT] ,[ADJ_AMT] ,[TAX_PER] ,[TAX_AMT],[CESS_PER] , [CESS_AMT]  ,[COST_RATE]  ,[AMOUNT] ,[NET_RATE] ,[FREE] ,[UNIT]  ,[EXTRA_TAX_PER] ,[EXTRA_TAX_AMT]  ,[DISCMODE] )  VALUES (@ID,@SNO,@PRODUCT,@ENTRY_ID,@SUPP_REF_NAME,@SUPP_REF_CODE,@MRP,@OTHER_COST,@BARCODE,@TOTALQTY,@RATE,@DISC_PER,@DISC_AMT,@ADJ_AMT,@TAX_PER,@TAX_AMT,@CESS_PER,@CESS_AMT,@COST_RATE,@AMOUNT,@NET_RATE,@FREE,@UNIT, @EXTRA_TAX_PER, @EXTRA_TAX_AMT, @DISCMODE)";
                // Dapper runs the INSERT once for each element of HOLDBILL_SUB and binds each
                // line's properties by name; an empty collection inserts no lines.
                await conn.ExecuteAsync(query, holdbillData.HOLDBILL_SUB, tran);
                // Without Commit, disposing tran at the end of the method rolls back the delete
                // and the inserts, so an exception before this point leaves both tables unchanged.
                tran.Commit();
                return Ok();

            }
            catch (Exception ex)
            {
                return BadRequest(JsonConvert.SerializeObject(ex.Message));
            }
        }
        /// <summary>
        /// Returns one held bill: the header row plus ACNAME, with its lines attached as
        /// HOLDBILL_SUB.
        /// </summary>
        [HttpPost]
        [Route("api/recallholdbill")]
        [Authorize]
        public async Task<IActionResult> recallHoldBill([FromBody] HOLDBILL_MAIN param)
        {
            try
            {
                var connectingUser = _appState.GetConnectingUser(Request);

                var con = connectingUser.userConnectionString;
                using SqlConnection conn = new(con);
                JsonSerializerSettings settings = new()
                {
                    NullValueHandling = NullValueHandling.Ignore
                };
                var paramSerialize = JsonConvert.SerializeObject(param, settings);
                HOLDBILL_MAIN holdbillData = JsonConvert.DeserializeObject<HOLDBILL_MAIN>(paramSerialize);
                // The join matches ACID against the PARAC sent in the request, not the stored
                // header's PARAC, so ACNAME belongs to the account the caller names.
                string model = "SELECT HM.*, ACNAME FROM HOLDBILL_MAIN HM LEFT JOIN RMD_ACLIST ON ACID=@PARAC WHERE SNO=@SNO";
                var result = await conn.QueryFirstOrDefaultAsync<HOLDBILL_MAIN>(model, holdbillData);

                string query = "SELECT [ID],[SNO],[PRODUCT] ,[ENTRY_ID],[SUPP_REF_NAME],[SUPP_REF_CODE],[MRP],[OTHER_COST],[BARCODE],[TOTALQTY],[RATE],[DISC_PER] ,[DISC_AMT] ,[ADJ_AMT] ,[TAX_PER] ,[TAX_AMT],[CESS_PER] , [CESS_AMT]  ,[COST_RATE]  ,[AMOUNT] ,[NET_RATE] ,[FREE] ,[UNIT]  ,[EXTRA_TAX_PER] ,[EXTRA_TAX_AMT]  ,[DISCMODE]  FROM [dbo].HOLDBILL_SUB WHERE SNO=@SNO";

                // Lines are fetched with the request's SNO and come back in whatever order the
                // database returns them, since the query has no ORDER BY.
                result.HOLDBILL_SUB = await conn.QueryAsync<HOLDBILL_SUB>(query, holdbillData);
                return Ok(result);

            }
            catch (Exception ex)
            {
                return BadRequest(JsonConvert.SerializeObject(ex.Message));
            }
        }
        /// <summary>
        /// Pages through the held bills the calling user saved, passing the caller's sort and
        /// filters to PagingHelper along with SNO and ASC.
        /// </summary>
        [HttpGet]
        [Route("api/recallallholdbill")]
        [Authorize]
        public async Task<IActionResult> getAllHoldBill([FromQuery] int currentPage, [FromQuery] int maxResultCount, [FromQuery] string sort, [FromQuery] string filters, object OrderBy = null)
        {
            try
            {
                var connectingUser = _appState.GetConnectingUser(Request);
                using SqlConnection conn = new(connectingUser.userConnectionString);
                // USER is bound as a parameter, and PagingHelper builds on this base query, so
                // every page stays limited to the caller's bills.
                string query = "SELECT HM.*,AC.ACNAME FROM HOLDBILL_MAIN HM LEFT JOIN RMD_ACLIST AC ON HM.PARAC=AC.ACID WHERE HM.[USER]=@USER";
                string PagedQuery = PagingHelper.GetPagedQuery(query, currentPage, maxResultCount, filters, sort, "SNO", "ASC");

                using var multi = await conn.QueryMultipleAsync(PagedQuery, new { USER = connectingUser.user });
                // The reads must follow the order of result sets in PagedQuery: a single count
                // first, then the page rows. Reading the rows first would map both wrongly.
                var resultCount = multi.ReadFirstOrDefault<int>();
                // Read(true) buffers the rows as dynamic objects, so they stay usable after multi
                // is disposed at the end of the method.
                var result = multi.Read(true);
                var returnObj = new
                {
                    result,
                    resultCount
                };

                return Ok(returnObj);
            }
            catch
            (Exception ex)
            {
                return BadRequest((JsonConvert.SerializeObject(ex.Message)));
            }

        }


        /// <summary>
        /// Passes the raw request body and the user to the data layer. It returns the
        /// FunctionResponse serialized when the status is ok, and otherwise only its result with a
        /// 400.
        /// </summary>
        [Authorize]
        [HttpPost]
        [Route("api/getStockSettlement")]
        public async Task<IActionResult> getStockSettlement([FromBody] object queryObj)
        {
            try
            {
                ConnectingUser cu = _appState.GetConnectingUser(Request);
                string con = cu.userConnectionString;
                var salesDataAccess = new TrnmainSaveAndLoad() { ConnString = con };

                FunctionResponse result = await salesDataAccess.getStockSettlement(cu, queryObj);

                if (result.status == "ok")
                {
                    string res = JsonConvert.SerializeObject(result, _serializerSettings);
                    return Ok(res);
                }
                else
                {
                    return BadRequest((JsonConvert.SerializeObject(result.result)));
                }
            }
            catch
                (Exception ex)
            {
                return BadRequest((JsonConvert.SerializeObject(ex.Message)));
            }
        }

        /// <summary>
        /// Saves a stock settlement from body.data and chooses a new save or an edit by body.mode;
        /// DisableRequestSizeLimit lets large product lists through.
        /// </summary>
        [HttpPost]
        [DisableRequestSizeLimit]
        [Route("api/saveStockSettlement")]
        [Authorize]
        public async Task<IActionResult> saveStockSettlement([FromBody] object param)
        {
            try
            {
                dynamic dynamicData = param as JObject;
                ConnectingUser connectingUser = _appState.GetConnectingUser(Request);
                JsonSerializerSettings settings = new JsonSerializerSettings
                {
                    NullValueHandling = NullValueHandling.Ignore
                };

                // The same body is read in two ways: param stays reachable as dynamic for mode,
                // while data becomes the typed TrnMainBaseModel, with nulls in its JSON ignored.
                TrnMainBaseModel trndMain = JsonConvert.DeserializeObject<TrnMainBaseModel>(((JObject)param).GetValue("data").ToString(), settings);
                string con = connectingUser.userConnectionString;
                FunctionResponse result = null;
                // The model goes to the constructor and the user to conUser, and the save methods
                // below also receive the user.
                var TrnDataAccess = new TrnmainSaveAndLoad(trndMain)
                {
                    ConnString = con,
                    conUser = connectingUser,
                };
                if (trndMain.VoucherType == VoucherTypeEnum.StockSettlement)
                {
                    // For settlement vouchers ProdList is copied through JSON into a new list of
                    // TrnProd, so ProdListWithDetailInfo holds separate objects, not the same
                    // references.
                    string Json = JsonConvert.SerializeObject(trndMain.ProdList);
                    List<TrnProd> ToList = JsonConvert.DeserializeObject<List<TrnProd>>(Json);
                    trndMain.ProdListWithDetailInfo = new ObservableCollection<TrnProd>(ToList);
                }

                // mode is compared exactly, case included, with NEW here and EDIT below; EDIT goes
                // to editValueSaveStockSettlement.
                if (dynamicData.mode == "NEW")
                {
                    FunctionResponse stockSettlement = await TrnDataAccess.saveStockSettlementApproval(connectingUser);
                    result = stockSettlement;
                }

                if (dynamicData.mode == "EDIT")
                {
                    FunctionResponse stockSettlement = await TrnDataAccess.editValueSaveStockSettlement(connectingUser);
                    result = stockSettlement;
                }

                // Whichever branch ran leaves its FunctionResponse in result, and that status
                // decides the reply.
                if (result.status == "ok")
                {
                    string res = JsonConvert.SerializeObject(result, _serializerSettings);
                    return Ok(res);
                }
                else
                {
                    return BadRequest((JsonConvert.SerializeObject(result.result)));
                }
            }
            catch
            (Exception ex)
            {
                return BadRequest((JsonConvert.SerializeObject(ex.Message)));
            }

        }



        /// <summary>
        /// Saves an approval transaction from body.data the same way as saveStockSettlement, except
        /// that only mode NEW is handled and there is no product-list copy.
        /// </summary>
        [HttpPost]
        [Route("api/saveApprovalTransaction")]
        [Authorize]
        public async Task<IActionResult> saveApprovalTransaction([FromBody] object param)
        {
            try
            {
                dynamic dynamicData = param as JObject;
                ConnectingUser connectingUser = _appState.GetConnectingUser(Request);
                JsonSerializerSettings settings = new JsonSerializerSettings
                {
                    NullValueHandling = NullValueHandling.Ignore
                };

                TrnMainBaseModel trndMain = JsonConvert.DeserializeObject<TrnMainBaseModel>(((JObject)param).GetValue("data").ToString(), settings);
                string con = connectingUser.userConnectionString;
                FunctionResponse result = null;
                var TrnDataAccess = new TrnmainSaveAndLoad(trndMain)
                {
                    ConnString = con,
                    conUser = connectingUser,
                };
                if (dynamicData.mode == "NEW")
                {
                    FunctionResponse _result = await TrnDataAccess.saveApprovalTransaction(connectingUser);
                    result = _result;
                }


                if (result.status == "ok")
                {
                    string res = JsonConvert.SerializeObject(result, _serializerSettings);
                    return Ok(res);
                }
                else
                {
                    return BadRequest((JsonConvert.SerializeObject(result.result)));
                }
            }
            catch
            (Exception ex)
            {
                return BadRequest((JsonConvert.SerializeObject(ex.Message)));
            }

        }



    }





}
