using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Dapper;
using ImsPosLibraryCore.Models;
using ImsPosLibraryCore.BusinessModels;
using ImsPosLibraryCore.DataAccessLayer;

using ERPServer.DataAccess;
using ERPServer.Models.Dto;
using Microsoft.AspNetCore.Mvc;
using System.Data.SqlClient;
using ERPServer.DataAccess.Helpers.CompanyConnStringHelper;
using ERPServer.DataAccess.Helpers.BranchHelper;
using ERPServer.DataAccess.Notification;
using ERPServer.Models;

using Microsoft.AspNetCore.Authorization;

namespace ERPServer.Controllers
{
    public partial class TransactionController : Controller
    {
        /// <summary>
        /// Authorized POST endpoint at api/saveTransaction. The body must be a JSON object with a
        /// data member holding the voucher, and it may have an extra member holding a list of
        /// voucher statuses. Success returns Ok with the serialized FunctionResponse. Failures
        /// return BadRequest, usually with the message or exception run through JsonConvert, so a
        /// plain message arrives as a quoted JSON string. The two "Division Acid is not Found"
        /// replies and the mobile tax invoice insert error instead pass a raw string.
        /// </summary>
        [HttpPost]
        [Route("api/saveTransaction")]
        [Authorize]
        public async Task<IActionResult> saveTransaction([FromBody] dynamic param)
        {
            // This try wraps the whole method, so any exception reaches the final catch and comes
            // back as a BadRequest with the serialized exception. That covers a body without a
            // data member, a null dereference, a short string passed to Substring, and a missing
            // row in one of the lookups.
            try
            {
                dynamic d = param as Newtonsoft.Json.Linq.JObject;
                // NullValueHandling.Ignore makes the deserializer skip JSON properties whose value
                // is null, so those properties keep whatever value the model gives them on
                // construction. The same settings object is reused later when the extra member is
                // read.
                Newtonsoft.Json.JsonSerializerSettings jss = new Newtonsoft.Json.JsonSerializerSettings();
                jss.NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore;
                // Only the data member is turned into the model. The rest of the body is read
                // separately: the extra member is read after a successful save.
                TrnMainBaseModel TrnMain = Newtonsoft.Json.JsonConvert.DeserializeObject<TrnMainBaseModel>((param as Newtonsoft.Json.Linq.JObject).GetValue("data").ToString(), jss);
                // The COMPANYID sent by the client is captured here before it is replaced with the
                // user's branch id further down. The proforma email step near the end compares
                // this captured value with the logged-in company id to decide whether to send.
                string comp = TrnMain.COMPANYID;
                // TRN_DATE is filled with the server date only when the client left it null; a
                // value the client supplied is kept.
                if (TrnMain.TRN_DATE == null)
                {
                    TrnMain.TRN_DATE = GlobalClass.GetServerDate();
                }

                // In NEW mode a sales invoice always takes today's date and the client's TRNDATE
                // is ignored. Other types take today only when TRNDATE is at or below
                // DateTime.MinValue, which is the value an unset date carries.
                if (TrnMain.Mode == "NEW")
                {
                    if (TrnMain.VoucherType == VoucherTypeEnum.SALESINVOICE)
                    {
                        TrnMain.TRNDATE = System.DateTime.Today;
                    }
                    if (TrnMain.TRNDATE <= DateTime.MinValue)
                    {
                        TrnMain.TRNDATE = System.DateTime.Today;
                    }

                }
                // IsOffline is set to 1 on every request, before any voucher-type branching.
                TrnMain.IsOffline = 1;

                var VCHRNO = d.VCHRNO;
                // The user is resolved from the request through _appState. A null user stops the
                // request before any database work, with a message about the connection string.
                ConnectingUser connectingUser = _appState.GetConnectingUser(this.Request);

                if (connectingUser == null)
                {
                    return BadRequest(Newtonsoft.Json.JsonConvert.SerializeObject("The ConnectionString property has not been initialized."));

                }

                // ConnectionSting holds the same value as connectingUser.userConnectionString.
                // Both are used to reach the company database below, while
                // MasterDBConnectionString is the separate master database.
                string ConnectionSting = connectingUser.userConnectionString;



                // This data-access object is only used by the reverse-invoice branch below, to
                // request a voucher number. The save further down builds its own
                // TrnmainSaveAndLoad on the final model.
                var TrnReverseDataAccess = new TrnmainSaveAndLoad(TrnMain);
                TrnReverseDataAccess.ConnString = ConnectionSting;
                TrnReverseDataAccess.conUser = connectingUser;

                // The reverse path applies only when AdditionalObj and INVOICETYPE are both
                // present; the null-conditional operators skip it otherwise, and the compare
                // ignores case. Each if tests the type left by the earlier ones. No target type
                // (PX, CREDITNOTE, RR, DX, PROFORMAREVERSE, DNCANCEL) is tested again further down
                // the chain, so at most one conversion fires. For example, a SALESINVOICE with
                // INVOICETYPE "reverse" becomes a CREDITNOTE with VoucherAbbName and VoucherPrefix
                // "RE".
                if (TrnMain.AdditionalObj?.INVOICETYPE?.ToUpper() == "REVERSE")
                {
                    if (TrnMain.VoucherType == VoucherTypeEnum.PURCHASEINVOICE)
                    {
                        TrnMain.VoucherType = VoucherTypeEnum.PX;

                        TrnMain.VoucherAbbName = "PX";
                        TrnMain.VoucherPrefix = "PX";
                    }
                    if (TrnMain.VoucherType == VoucherTypeEnum.SALESINVOICE)
                    {
                        TrnMain.VoucherType = VoucherTypeEnum.CREDITNOTE;


                        TrnMain.VoucherAbbName = "RE";
                        TrnMain.VoucherPrefix = "RE";
                    }

                    if (TrnMain.VoucherType == VoucherTypeEnum.SALESRETURN)
                    {
                        TrnMain.VoucherType = VoucherTypeEnum.RR;

                        TrnMain.VoucherAbbName = "RR";
                        TrnMain.VoucherPrefix = "RR";
                    }

                    if (TrnMain.VoucherType == VoucherTypeEnum.DEBITNOTE)
                    {
                        TrnMain.VoucherType = VoucherTypeEnum.DX;

                        TrnMain.VoucherAbbName = "DX";
                        TrnMain.VoucherPrefix = "DX";
                    }
                    if (TrnMain.VoucherType == VoucherTypeEnum.PROFORMAINVOICE)
                    {
                        TrnMain.VoucherType = VoucherTypeEnum.PROFORMAREVERSE;

                        TrnMain.VoucherAbbName = "PQ";
                        TrnMain.VoucherPrefix = "PQ";
                    }
                    if (TrnMain.VoucherType == VoucherTypeEnum.DN)
                    {
                        TrnMain.VoucherType = VoucherTypeEnum.DNCANCEL;

                        TrnMain.VoucherAbbName = "DQ";
                        TrnMain.VoucherPrefix = "DQ";
                    }
                    // After the re-typing, a voucher number is requested for the converted type
                    // through the reverse data-access object.
                    FunctionResponse ret = TrnReverseDataAccess.getVoucherNo(connectingUser);
                    // BSDATE is recomputed from TRNDATE by GeneralMethods.GetBSDate, so it follows
                    // the date fixed in NEW mode above.
                    TrnMain.BSDATE = GeneralMethods.GetBSDate((TrnMain.TRNDATE));
                }
                // The reference-number rules run only when RefNoReqInvEntry is 1, and OPENING
                // vouchers are exempt. CHALANNOPREFIX is prepended whenever it is non-empty, even
                // if EnableRefno is off, so the stored CHALANNO includes it. For example, prefix
                // "A-" with CHALANNO "101" stores and checks "A-101".
                if (connectingUser.systemsettings.RefNoReqInvEntry == 1)
                {
                    using (var con = new SqlConnection(connectingUser.userConnectionString))
                    {

                        if (TrnMain.VoucherType != VoucherTypeEnum.OPENING)
                        {
                            if (!string.IsNullOrEmpty(TrnMain.CHALANNOPREFIX))
                                TrnMain.CHALANNO = TrnMain.CHALANNOPREFIX + TrnMain.CHALANNO;
                            if (connectingUser.systemsettings.EnableRefno == 1)
                            {
                                if (!string.IsNullOrEmpty(((TrnMain.CHALANNO))))
                                {
                                    // Any TRNMAIN row with the same CHALANNO returns the duplicate
                                    // error, whatever its voucher type or number and whatever the
                                    // request's mode. ExecuteScalar yields null when no row
                                    // matches, which lets the request pass.
                                    if (!string.IsNullOrEmpty(con.ExecuteScalar<string>("select top 1 chalanno from trnmain where CHALANNO = @CHALANNO ", new { CHALANNO = ((TrnMain.CHALANNO)) })))
                                    {
                                        return BadRequest(Newtonsoft.Json.JsonConvert.SerializeObject("Reference no. is already existed!"));
                                    }
                                }

                                else
                                {
                                    // With EnableRefno on, an empty reference number is rejected
                                    // outright.
                                    return BadRequest(Newtonsoft.Json.JsonConvert.SerializeObject("Reference no. cannot be empty!"));
                                }


                            }
                        }

                    }
                }

                // Only new vouchers record the creating user. An edit keeps the TRNUSER sent by
                // the client.
                if (TrnMain.Mode == "NEW")
                {


                    TrnMain.TRNUSER = connectingUser.user;

                }

                // Edits are refused once downstream documents exist. A purchase invoice is locked
                // if any TRNMAIN row names it in REFBILL. A purchase order is locked when its
                // RMD_ORDERMAIN POST flag is 1. ISNULL maps a NULL POST to 0, and a missing order
                // row also gives 0, so both allow the edit.
                if (TrnMain.Mode == "EDIT")
                {
                    if (TrnMain.VoucherType == VoucherTypeEnum.PURCHASEINVOICE)
                    {
                        using (var con = new SqlConnection(connectingUser.userConnectionString))
                        {

                            if (!string.IsNullOrEmpty(con.ExecuteScalar<string>("SELECT VCHRNO FROM TRNMAIN WHERE REFBILL=@VCHRNO ", new { VCHRNO = TrnMain.VCHRNO })))
                            {
                                return BadRequest(Newtonsoft.Json.JsonConvert.SerializeObject("Sales Invoice is already created for this purchase.You cannot edit it "));

                            }
                        }
                    }
                    if (TrnMain.VoucherType == VoucherTypeEnum.PURCHASEORDER)
                    {
                        using (var con = new SqlConnection(connectingUser.userConnectionString))
                        {

                            if (con.ExecuteScalar<int>("SELECT ISNULL(POST,0) FROM RMD_ORDERMAIN WHERE VCHRNO=@VCHRNO", new { VCHRNO = TrnMain.VCHRNO }) == 1)
                            {
                                return BadRequest(Newtonsoft.Json.JsonConvert.SerializeObject("Purchase order is already delivered.You cannot edit it "));

                            }
                        }
                    }

                    // The edit date and time stamps set here are set again for every mode further
                    // down, so these values are overwritten before the save.
                    TrnMain.EDATE = GlobalClass.GetServerDate();
                    // The "hh-mm-ss" format uses a 12-hour clock and hyphens, so a server time of
                    // 14:05:09 is stored as "02-05-09".
                    TrnMain.EDITTIME = GlobalClass.GetServerDateTime().ToString("hh-mm-ss");

                    TrnMain.EditUser = connectingUser.user;
                }

                // Sales-invoice guards: a credit limit, an already-invoiced REFBILL, and a monthly
                // cap on counter cash sales per BILLTO.
                if (TrnMain.VoucherType == VoucherTypeEnum.SALESINVOICE)
                {
                    // The credit-limit check needs TRNAC and a TRNMODE of CREDIT in any case. The
                    // balance sums DRAMNT minus CRAMNT over TRNTRAN for the account. It excludes
                    // the current VCHRNO so that editing an invoice does not count its old amount
                    // twice.
                    if (TrnMain.TRNAC != null && TrnMain.TRNMODE != null && TrnMain.TRNMODE.ToUpper() == "CREDIT")
                    {
                        using (var con = new SqlConnection(connectingUser.userConnectionString))
                        {
                            decimal balance = con.ExecuteScalar<decimal>($"SELECT  SUM(ISNULL(DRAMNT,0) - ISNULL(CRAMNT,0)) balance  FROM TRNTRAN WHERE A_ACID = @TRNAC AND VCHRNO!=@VCHRNO ", new { TRNAC = TrnMain.TRNAC, VCHRNO = TrnMain.VCHRNO });
                            decimal CREDITLIMIT = con.ExecuteScalar<decimal>($"SELECT CRLIMIT FROM RMD_ACLIST WHERE ACID =@TRNAC ", new { TRNAC = TrnMain.TRNAC });
                            // A CRLIMIT of 0, or no account row, disables the limit. Example:
                            // limit 100000, outstanding balance 80000 and NETAMNT 25000 give
                            // 105000, which exceeds the limit and is rejected. A NETAMNT of 20000
                            // would give exactly 100000 and pass, because the test is strictly
                            // greater.
                            if (CREDITLIMIT > 0 && CREDITLIMIT<(TrnMain.NETAMNT+balance) )
                            {
                                return BadRequest(Newtonsoft.Json.JsonConvert.SerializeObject($"Credit Limit is Exceeded for this Customer..Credit Limit :{CREDITLIMIT},Credit amount:{balance} and bill amount:{TrnMain.NETAMNT} "));

                            }
                        }
                    }


                    // Any TRNMAIN voucher starting with TI that already carries this REFBILL
                    // blocks the save. The message calls it a sales invoice. The check runs in
                    // EDIT mode as well and does not exclude the voucher being edited.
                    using (var con = new SqlConnection(connectingUser.userConnectionString))
                    {
                        if (!string.IsNullOrEmpty(TrnMain.REFBILL))
                        {
                            if (!string.IsNullOrEmpty(con.ExecuteScalar<string>("select vchrno from trnmain where VCHRNO like 'TI%' and REFBILL=@REFBILL ", new { REFBILL = TrnMain.REFBILL })))
                            {
                                return BadRequest(Newtonsoft.Json.JsonConvert.SerializeObject("Sales Invoice has been created For " + TrnMain.REFBILL));

                            }
                        }
                    }
                    // The monthly cap applies to CASH invoices when ALLOWCOUNTERSALES is 1. It is
                    // skipped when REFBILL starts with "PP" or REFORDBILL starts with "SO".
                    // Substring(0, 2) throws on a one-character reference, which the outer catch
                    // returns as BadRequest.
                    if (TrnMain.TRNMODE != null && TrnMain.TRNMODE.ToUpper() == "CASH" && connectingUser.systemsettings.ALLOWCOUNTERSALES == 1)
                    {
                        if (string.IsNullOrEmpty(TrnMain.REFBILL) || TrnMain.REFBILL.Substring(0, 2) != "PP")
                        {
                            if (string.IsNullOrEmpty(TrnMain.REFORDBILL) || TrnMain.REFORDBILL.Substring(0, 2) != "SO")
                            {
                                using (var con = new SqlConnection(connectingUser.userConnectionString))
                                {
                                    // DATEMITI maps today's AD date to a MITI string. The code
                                    // reads the month from characters 3–4 and the year from
                                    // characters 6–9, so it expects a dd/MM/yyyy layout. A null
                                    // MITI makes Substring throw, which ends in the outer catch.
                                    var BS_DATE = con.ExecuteScalar<string>("SELECT MITI from DATEMITI WHERE AD =CAST(GetDate() As date)");
                                    var month = BS_DATE.Substring(3, 2);
                                    var year = BS_DATE.Substring(6, 4);
                                    // The first day of the same month is rebuilt in that layout;
                                    // for example a MITI of 15/09/yyyy gives "01/09/yyyy". Its AD
                                    // equivalent is then looked up.
                                    var starting_date = "01" + "/" + month + "/" + year;
                                    // Despite its name, Enddate holds the AD date of the first day
                                    // of the month and serves as the lower bound of the range
                                    // below.
                                    var Enddate = con.ExecuteScalar<string>("SELECT AD from DATEMITI WHERE MITI = @get_bsmonthinitialdate ", new { get_bsmonthinitialdate = starting_date });
                                    // The query totals NETAMNT of TI-prefixed vouchers for the
                                    // same BILLTO name from the month's first day up to today,
                                    // inclusive. ISNULL makes an empty month return 0.
                                    var BILLTO = "SELECT isnull(sum(NETAMNT),0) NETAMNT FROM TRNMAIN WHERE VCHRNO LIKE 'TI%' AND TRNDATE BETWEEN @get_admonthinitialdate AND CAST(GetDate() As date) and BILLTO = @BILLTO ";
                                    var totalValue = con.ExecuteScalar<decimal>(BILLTO, new {get_admonthinitialdate = Enddate, BILLTO=TrnMain.BILLTO});
                                    // The cap is checked only when the customer already has
                                    // invoices this month. The first invoice of a month therefore
                                    // passes whatever its size. Example: 90000 already billed plus
                                    // a new 15000 gives 105000, above 99999, and is rejected. With
                                    // nothing billed yet, a 150000 invoice passes.
                                    if (totalValue > 0)
                                    {
                                        var netamt = TrnMain.NETAMNT;
                                        if (totalValue + netamt > 99999)
                                        {
                                            return BadRequest(Newtonsoft.Json.JsonConvert.SerializeObject("Net amount exceed 99,999 for " + TrnMain.BILLTO + " this month"));
                                        }

                                    }
                                }

                            }
                        }

                    }

                }



                // For a proforma invoice, or a sales invoice without REFBILL, created from a sales
                // order: a new voucher whose REFORDBILL starts with "SO" is refused if INVMAIN
                // already holds a voucher for that order. Edits skip this check, so an existing
                // voucher can still be saved against its own order.
                if (TrnMain.VoucherType == VoucherTypeEnum.PROFORMAINVOICE || (TrnMain.VoucherType == VoucherTypeEnum.SALESINVOICE && string.IsNullOrEmpty(TrnMain.REFBILL)))
                {
                    if (TrnMain.Mode != "EDIT" && !string.IsNullOrEmpty(TrnMain.REFORDBILL) && TrnMain.REFORDBILL.Substring(0, 2) == "SO")
                    {

                        using (var gst = new SqlConnection(connectingUser.userConnectionString))
                        {
                            if (!string.IsNullOrEmpty(gst.ExecuteScalar<string>("select REFORDBILL from invmain where REFORDBILL =@REFORDBILL", new { REFORDBILL = TrnMain.REFORDBILL })))
                            {
                                return BadRequest(Newtonsoft.Json.JsonConvert.SerializeObject("Sales Order has already been saved of  " + TrnMain.REFORDBILL));

                            }
                        }
                    }
                }
                // For a PURCHASERETURNCANCEL, the voucher is rebuilt from the referenced return
                // (REFBILL), after checking the other company's database. Its ledger lines and
                // product rows from the company database replace whatever lists the client sent.
                if (TrnMain.VoucherType == VoucherTypeEnum.PURCHASERETURNCANCEL)
                {
                    string branchId = string.Empty;

                    // The party account's companyid names the other company. When it is set, that
                    // company's own database is opened through CompanyConnectionStringHelper,
                    // using the master connection string.
                    string SqlQuery = "select companyid from rmd_aclist where acid =@PARAC";
                        using (IDbConnection conn = new SqlConnection(ConnectionSting))
                        {
                           branchId = conn.ExecuteScalar<string>(SqlQuery, new { PARAC = TrnMain.PARAC });
                    }
                    if (!string.IsNullOrEmpty(branchId))
                    {
                        string MasterDBConnectionString = CompanyConnectionStringHelper.getIndividualDBConnection(branchId, connectingUser.MasterDBConnectionString);
                     
                        using (IDbConnection conn = new SqlConnection(MasterDBConnectionString))
                        {
                            // If that other database already has a voucher starting with PI that
                            // refers to the same REFBILL, the cancel is refused and the error
                            // names that voucher.
                            string Query = "select vchrno from trnmain where VCHRNO like 'PI%' and REFBILL =@REFBILL" ;
                            string getGRNVchrno = conn.ExecuteScalar<string>(Query, new { REFBILL = TrnMain.REFBILL });
                            if (!string.IsNullOrEmpty(getGRNVchrno))
                            {
                                return BadRequest(Newtonsoft.Json.JsonConvert.SerializeObject("Sales Invoice Cancel Failed.GRN is already created For " + TrnMain.REFBILL + " on " + getGRNVchrno));

                            }
                        }
                    }

                    using (IDbConnection conn = new SqlConnection(ConnectionSting))
                    {
                        string PURMAINQUERY = "SELECT [VCHRNO],[CHALANNO],[DIVISION],[A_ACID],[DRAMNT],[CRAMNT],[B_ACID],[NARATION],[TOACID],[NARATION1],[ChequeNo],[ChequeDate],[FCurrency],[FCurAmount],[CostCenter],[MultiJournalSno],[PhiscalID],[BANKDATE],[SNO],[stamp]\r\n                                              FROM [dbo].[TRNTRAN] TRNTRAN WHERE VCHRNO=@REFBILL ";

                        // The referenced voucher's TRNTRAN rows are loaded fully into memory.
                        // Buffered plus ToList lets the loop below edit them by index after the
                        // connection is no longer needed.
                        var PURMAINROW = conn.Query<TrnTran>(PURMAINQUERY, new { REFBILL = TrnMain.REFBILL }, buffered: true).ToList();
                        int PURMAINROWCOUNT = 0;
                        // Debit and credit are swapped on each line so the new voucher posts the
                        // opposite entries. Example: a line with DRAMNT 500 and CRAMNT 0 becomes
                        // DRAMNT 0 and CRAMNT 500. The index counter walks the list in the same
                        // order as the foreach, so it always points at the current row.
                        foreach (TrnTran tran in PURMAINROW)
                        {

                            decimal transferCR = tran.CRAMNT;
                            PURMAINROW[PURMAINROWCOUNT].CRAMNT = tran.DRAMNT;
                            PURMAINROW[PURMAINROWCOUNT].DRAMNT = transferCR;

                            PURMAINROWCOUNT = PURMAINROWCOUNT + 1;


                        }
                        // The swapped lines replace TrntranList entirely, so ledger lines sent by
                        // the client are discarded.
                        TrnMain.TrntranList = new System.Collections.ObjectModel.ObservableCollection<TrnTran>(PURMAINROW);


                    }

                    using (IDbConnection conn = new SqlConnection(ConnectionSting))
                    {
                        string PURPRODQUERY = "SELECT [VCHRNO]\r\n                                              ,[CHALANNO]\r\n                                              ,[DIVISION]\r\n                                              ,[MCODE]\r\n                                              ,[UNIT]\r\n                                              ,[Quantity]\r\n                                              ,[RealQty]\r\n                                              ,[AltQty]\r\n                                              ,[RATE]\r\n                                              ,[AMOUNT]\r\n                                              ,[DISCOUNT]\r\n                                              ,[VAT]\r\n                                              ,[REALRATE]\r\n                                              ,[EXPORT]\r\n                                              ,[IDIS]\r\n                                              ,[OPQTY]\r\n                                              ,[REALQTY_IN]\r\n                                              ,[ALTQTY_IN]\r\n                                              ,[WAREHOUSE]\r\n                                              ,[REFBILLQTY]\r\n                                              ,[SPRICE]\r\n                                              ,[EXPDATE]\r\n                                              ,[REFOPBILL]\r\n                                              ,[ALTUNIT]\r\n                                              ,[TRNAC]\r\n                                              ,[PRATE]\r\n                                              ,[VRATE]\r\n                                              ,[ALTRATE]\r\n                                              ,[VPRATE]\r\n                                              ,[VSRATE]\r\n                                              ,[TAXABLE]\r\n                                              ,[NONTAXABLE]\r\n                                              ,[INVRATE]\r\n                                              ,[EXRATE]\r\n                                              ,[NCRATE]\r\n                                              ,[CRATE]\r\n                                              ,[SNO]\r\n                                              ,[CUSTOM]\r\n                                              ,[WEIGHT]\r\n                                              ,[DRATE]\r\n                                              ,[CARTON]\r\n                                              ,[INVOICENO]\r\n                                              ,[ISSUENO]\r\n                                              ,[BC]\r\n                                              ,[GENERIC]\r\n                                              ,[BATCH]\r\n                                              ,[MFGDATE]\r\n                                              ,[MANUFACTURER]\r\n                                              ,[SERVICETAX]\r\n                                              ,[BCODEID] \r\n                                              ,[SALESMANID]\r\n                                              ,[PhiscalID]\r\n                                              ,[STAMP]\r\n                                              ,[ITEMDESC]\r\n                                              ,[DNID]\r\n                                              ,[PROMOTION]\r\n                                              ,[LOYALTY]\r\n                                              ,[INDDISCOUNT]\r\n                                              ,[FLATDISCOUNT]\r\n                                              ,[NETAMOUNT]\r\n                                              ,[ADDTIONALROW]\r\n                                              ,[COSTCENTER]\r\n                                              ,[ISVAT]\r\n                                              ,[PRODCONDITION]\r\n                                              ,[PRODMODE]\r\n                                              ,[ITEMTYPE]\r\n                                              ,[RECEIVEDTYPE]\r\n                                              ,[REMARKS]\r\n                                              ,[ISSERVICECHARGE]\r\n                                              ,[SCHEMESAPPLIED]\r\n                                              ,[PrimaryDiscount]\r\n                                              ,[SecondaryDiscount]\r\n                                              ,[LiquiditionDiscount]\r\n                                              ,[GSTRATE]\r\n                                              ,[INDDISCOUNTRATE]\r\n                                              ,[COMPANYID]\r\n                                              ,[MRP]\r\n                                               FROM [dbo].[TRNPROD] WHERE VCHRNO=@REFBILL ";

                        var PURPRODROW = conn.Query<TrnProd>(PURPRODQUERY, new { REFBILL = TrnMain.REFBILL }, buffered: true).ToList();
                        int PURPRODROWCOUNT = 0;
                        foreach (TrnProd trnprod in PURPRODROW)
                        {

                            // Outgoing quantities move to the incoming side: RealQty 10 becomes
                            // REALQTY_IN 10 with RealQty 0, and AltQty moves the same way. Any
                            // REALQTY_IN or ALTQTY_IN already on the row is overwritten, not added
                            // to.
                            PURPRODROW[PURPRODROWCOUNT].REALQTY_IN = trnprod.RealQty;
                            PURPRODROW[PURPRODROWCOUNT].RealQty = 0;
                            PURPRODROW[PURPRODROWCOUNT].ALTQTY_IN = trnprod.AltQty;
                            PURPRODROW[PURPRODROWCOUNT].AltQty = 0;

                            PURPRODROWCOUNT = PURPRODROWCOUNT + 1;

                        }
                        // The rebuilt rows replace ProdList, so product rows sent by the client
                        // are not saved for this type.
                        TrnMain.ProdList = new System.Collections.ObjectModel.ObservableCollection<TrnProd>(PURPRODROW);

                    }
                }

                // A SALESRETURNCANCEL tagged "SALESRETURNCANCEL", or a PROFORMARETURN, is rebuilt
                // from the referenced voucher. A proforma return reads the INVMAIN, INVPROD and
                // INVTRAN tables and the other type reads the TRN tables. The table names come
                // only from these fixed constants, which is why they can be concatenated into the
                // SQL.
                if ((TrnMain.VoucherType == VoucherTypeEnum.SALESRETURNCANCEL && TrnMain.tag == "SALESRETURNCANCEL") || TrnMain.VoucherType == VoucherTypeEnum.PROFORMARETURN)
                {
                    string MAIN_TABLE = TrnMain.VoucherType == VoucherTypeEnum.PROFORMARETURN ? "INVMAIN" : "TRNMAIN";
                    string PROD_TABLE = TrnMain.VoucherType == VoucherTypeEnum.PROFORMARETURN ? "INVPROD" : "TRNPROD";
                    string TRAN_TABLE = TrnMain.VoucherType == VoucherTypeEnum.PROFORMARETURN ? "INVTRAN" : "TRNTRAN";
                    using (IDbConnection conn = new SqlConnection(ConnectionSting))
                    {
                        // If a voucher starting with RR already refers to this REFBILL in the
                        // chosen main table, the request is refused. Each type gets its own
                        // wording.
                        string getVoucherNo = "select vchrno from " + MAIN_TABLE + " where VCHRNO like 'RR%' and REFBILL =@REFBILL ";
                        string getGRNVchrno = conn.ExecuteScalar<string>(getVoucherNo, new { REFBILL = TrnMain.REFBILL });
                        if (!string.IsNullOrEmpty(getGRNVchrno))
                        {
                            if (TrnMain.VoucherType == VoucherTypeEnum.PROFORMARETURN)
                            {
                                return BadRequest(Newtonsoft.Json.JsonConvert.SerializeObject("Proforma Reverese already Reconciled For " + TrnMain.REFBILL));
                            }
                            else
                            {
                                return BadRequest(Newtonsoft.Json.JsonConvert.SerializeObject("Sales Return Cancel is already created For " + TrnMain.REFBILL));
                            }
                        }
                    }
                    using (IDbConnection conn = new SqlConnection(ConnectionSting))
                    {

                        string PURMAINQUERY = @"SELECT [VCHRNO]
                                                  ,[CHALANNO],[DIVISION],[A_ACID],[DRAMNT],[CRAMNT],[B_ACID],[NARATION],[TOACID]
                                                  ,[NARATION1]
                                                  ,[ChequeNo]
                                                  ,[ChequeDate]
                                                  ,[FCurrency]
                                                  ,[FCurAmount]
                                                  ,[CostCenter]
                                                  ,[MultiJournalSno]
                                                  ,[PhiscalID]
                                                  ,[BANKDATE]
                                                  ,[SNO]
                                                  ,[stamp]
                                              FROM " + TRAN_TABLE + " TRNTRAN WHERE VCHRNO=@REFBILL";

                        // Ledger lines are loaded from the chosen tran table. Their debit and
                        // credit are swapped exactly as in the purchase-return-cancel branch, then
                        // they replace TrntranList.
                        var PURMAINROW = conn.Query<TrnTran>(PURMAINQUERY, new { REFBILL = TrnMain.REFBILL }, buffered: true).ToList();
                        int PURMAINROWCOUNT = 0;
                        foreach (TrnTran tran in PURMAINROW)
                        {

                            decimal transferCR = tran.CRAMNT;
                            PURMAINROW[PURMAINROWCOUNT].CRAMNT = tran.DRAMNT;
                            PURMAINROW[PURMAINROWCOUNT].DRAMNT = transferCR;

                            PURMAINROWCOUNT = PURMAINROWCOUNT + 1;


                        }
                        TrnMain.TrntranList = new System.Collections.ObjectModel.ObservableCollection<TrnTran>(PURMAINROW);


                    }

                    using (IDbConnection conn = new SqlConnection(ConnectionSting))
                    {
                        // WAREHOUSE is selected twice, the second copy under the alias
                        // FIXEDWAREHOUSE. FIXEDWAREHOUSE keeps the stored warehouse while
                        // WAREHOUSE is changed in the proforma loop below.
                        string PURPRODQUERY = @"SELECT [VCHRNO]
                                              ,[CHALANNO]
                                              ,[DIVISION]
                                              ,[MCODE]
                                              ,[UNIT]
                                              ,[Quantity]
                                              ,[RealQty]
                                              ,[AltQty]
                                              ,[RATE]
                                              ,[AMOUNT]
                                              ,[DISCOUNT]
                                              ,[VAT]
                                              ,[REALRATE]
                                              ,[EXPORT]
                                              ,[IDIS]
                                              ,[OPQTY]
                                              ,[REALQTY_IN]
                                              ,[ALTQTY_IN]
                                              ,[WAREHOUSE]
                                              ,[WAREHOUSE] FIXEDWAREHOUSE
                                              ,[REFBILLQTY]
                                              ,[SPRICE]
                                              ,[EXPDATE]
                                              ,[REFOPBILL]
                                              ,[ALTUNIT]
                                              ,[TRNAC]
                                              ,[PRATE]
                                              ,[VRATE]
                                              ,[ALTRATE]
                                              ,[VPRATE]
                                              ,[VSRATE]
                                              ,[TAXABLE]
                                              ,[NONTAXABLE]
                                              ,[INVRATE]
                                              ,[EXRATE]
                                              ,[NCRATE]
                                              ,[CRATE]
                                              ,[SNO]
                                              ,[CUSTOM]
                                              ,[WEIGHT]
                                              ,[DRATE]
                                              ,[CARTON]
                                              ,[INVOICENO]
                                              ,[ISSUENO]
                                              ,[BC]
                                              ,[GENERIC]
                                              ,[BATCH]
                                              ,[MFGDATE]
                                              ,[MANUFACTURER]
                                              ,[SERVICETAX]
                                              ,[BCODEID] 
                                              ,[SALESMANID]
                                              ,[PhiscalID]
                                              ,[STAMP]
                                              ,[ITEMDESC]
                                              ,[DNID]
                                              ,[PROMOTION]
                                              ,[LOYALTY]
                                              ,[INDDISCOUNT]
                                              ,[FLATDISCOUNT]
                                              ,[NETAMOUNT]
                                              ,[ADDTIONALROW]
                                              ,[COSTCENTER]
                                              ,[ISVAT]
                                              ,[PRODCONDITION]
                                              ,[PRODMODE]
                                              ,[ITEMTYPE]
                                              ,[RECEIVEDTYPE]
                                              ,[REMARKS]
                                              ,[ISSERVICECHARGE]
                                              ,[SCHEMESAPPLIED]
                                              ,[PrimaryDiscount]
                                              ,[SecondaryDiscount]
                                              ,[LiquiditionDiscount]
                                              ,[GSTRATE]
                                              ,[INDDISCOUNTRATE]
                                              ,[COMPANYID]
                                              ,[MRP],
                                               [ALTERNATEQUANTIY],
                                                [ALTCONFACTOR],
                                            BASEUNIT,BATCHID,FREEQTY
                                               FROM " + PROD_TABLE + " WHERE VCHRNO=@REFBILL";

                        var PURPRODROW = conn.Query<TrnProd>(PURPRODQUERY, new { REFBILL = TrnMain.REFBILL }, buffered: true).ToList();
                        int PURPRODROWCOUNT = 0;
                        // For the sales-return-cancel case, incoming quantities move back to
                        // outgoing: REALQTY_IN 4 becomes RealQty 4 with REALQTY_IN 0, and
                        // ALTQTY_IN moves to AltQty the same way.
                        if (TrnMain.VoucherType != VoucherTypeEnum.PROFORMARETURN)
                        {
                            foreach (TrnProd trnprod in PURPRODROW)
                            {

                                PURPRODROW[PURPRODROWCOUNT].RealQty = trnprod.REALQTY_IN;
                                PURPRODROW[PURPRODROWCOUNT].REALQTY_IN = 0;
                                PURPRODROW[PURPRODROWCOUNT].AltQty = trnprod.ALTQTY_IN;
                                PURPRODROW[PURPRODROWCOUNT].ALTQTY_IN = 0;

                                PURPRODROWCOUNT = PURPRODROWCOUNT + 1;

                            }
                        }
                        // Proforma returns keep their quantities and instead swap the two
                        // warehouses. FIXEDWAREHOUSE is what stops a double swap. A row from "Main
                        // Warehouse" is set to "Proforma Warehouse" by the first test, and the
                        // second test then fails because FIXEDWAREHOUSE still reads "Main
                        // Warehouse". A row from "Proforma Warehouse" goes to "Main Warehouse".
                        // Rows in any other warehouse are left unchanged.
                        if (TrnMain.VoucherType == VoucherTypeEnum.PROFORMARETURN)
                        {

                            foreach (TrnProd trnprod in PURPRODROW)
                            {
                                if (trnprod.WAREHOUSE == "Main Warehouse" && trnprod.FIXEDWAREHOUSE == "Main Warehouse")
                                {
                                    trnprod.WAREHOUSE = "Proforma Warehouse";

                                }
                                if (trnprod.WAREHOUSE == "Proforma Warehouse" && trnprod.FIXEDWAREHOUSE == "Proforma Warehouse")
                                {
                                    trnprod.WAREHOUSE = "Main Warehouse";

                                }
                                PURPRODROWCOUNT = PURPRODROWCOUNT + 1;

                            }

                        }
                        // The adjusted rows replace ProdList for both rebuilt types.
                        TrnMain.ProdList = new System.Collections.ObjectModel.ObservableCollection<TrnProd>(PURPRODROW);

                    }
                }

                // A sales invoice tagged exactly "shipto" (lower case) takes its party details
                // from the account named in AdditionalObj.SHIPNAME. A missing AdditionalObj or an
                // unknown account is refused.
                if (TrnMain.VoucherType == VoucherTypeEnum.SALESINVOICE && TrnMain.tag == "shipto")
                {
                    if (TrnMain.AdditionalObj == null)
                    {
                        return BadRequest(Newtonsoft.Json.JsonConvert.SerializeObject("ShipTo Info not Found"));
                    }

                    using (SqlConnection conn0 = new SqlConnection(connectingUser.userConnectionString))
                    {
                        dynamic BILLTO = conn0.QueryFirstOrDefault("SELECT ACID,ACNAME,ADDRESS,PMODE,CRPERIOD,PSTYPE FROM RMD_ACLIST WHERE ACID =@SHIPNAME ", new { SHIPNAME = TrnMain.AdditionalObj.SHIPNAME });

                        if ((BILLTO) == null)
                        {
                            return BadRequest(Newtonsoft.Json.JsonConvert.SerializeObject("ShipTo Customer not Found"));

                        }
                        // Party account, name, address and payment mode are copied from the
                        // account row. TRNAC becomes the configured cash account for CASH (any
                        // case) and the party account otherwise.
                        TrnMain.PARAC = (BILLTO).ACID;
                        TrnMain.BILLTO = (BILLTO).ACNAME;
                        TrnMain.BILLTOADD = (BILLTO).ADDRESS;
                        TrnMain.TRNMODE = (BILLTO).PMODE;
                        if (!string.IsNullOrEmpty(TrnMain.TRNMODE) && TrnMain.TRNMODE.ToUpper() == "CASH")
                        {
                            TrnMain.TRNAC = connectingUser.systemsettings.CashAc;
                        }
                        else
                        {
                            TrnMain.TRNAC = TrnMain.PARAC;
                        }
                        // CRPERIOD goes through ToString before the decimal conversion. A NULL
                        // CRPERIOD makes that call throw, and the outer catch returns it as
                        // BadRequest.
                        TrnMain.CREDITDAYS = Convert.ToDecimal((BILLTO).CRPERIOD.ToString());
                        // AdditionalObj is replaced with a fresh object holding only TRNTYPE from
                        // the account's PSTYPE. Every other additional field sent by the client,
                        // including SHIPNAME, is dropped before the save.
                        TrnMain.AdditionalObj = new TrnMain_AdditionalInfo();
                        TrnMain.AdditionalObj.TRNTYPE = (BILLTO).PSTYPE;


                    }
                }


                // AdditionalObj must be present for purchase invoices at this point; the null
                // default is only filled in later. The duplicate checks run only when CREFBILL is
                // empty.
                if (TrnMain.VoucherType == VoucherTypeEnum.PURCHASEINVOICE && string.IsNullOrEmpty(TrnMain.AdditionalObj.CREFBILL))
                {
                    using (var con = new SqlConnection(connectingUser.userConnectionString))
                    {
                        // A supplier's invoice number may appear only once per party in PURMAIN.
                        // In EDIT mode the voucher's own number is excluded through NOT LIKE. With
                        // no wildcard characters in VCHRNO this works as a not-equal test.
                        string query = "SELECT VCHRNO FROM PURMAIN WHERE REFBILL =@REFBILL AND PARAC=@PARAC ";
                        if (TrnMain.Mode.ToUpper() == "EDIT")
                        {
                            query += " AND VCHRNO NOT Like @VCHRNO";
                        }
                        if (!string.IsNullOrEmpty(con.ExecuteScalar<string>(query, new { REFBILL = TrnMain.REFBILL, PARAC = TrnMain.PARAC, VCHRNO = TrnMain.VCHRNO })))
                        {
                            return BadRequest(Newtonsoft.Json.JsonConvert.SerializeObject("Invoice number " + TrnMain.REFBILL + " already exist for " + TrnMain.BILLTO));

                        }
                        // A second check refuses a purchase invoice when TRNMAIN already has a
                        // voucher with the same REFBILL and JOBNO.
                        if (!string.IsNullOrEmpty(con.ExecuteScalar<string>("SELECT VCHRNO FROM TRNMAIN WHERE REFBILL=@REFBILL AND JOBNO=@JOBNO", new { REFBILL = TrnMain.REFBILL, JOBNO = TrnMain.JOBNO })))
                        {
                            return BadRequest(Newtonsoft.Json.JsonConvert.SerializeObject("Purchase Invoice is already created for this Si."));

                        }
                    }

                }
                // For ESEWAREQUEST vouchers, REFBILL must be unique across INVMAIN, with no
                // exception for edits.
                if (TrnMain.VoucherType == VoucherTypeEnum.ESEWAREQUEST)
                {
                    using (var con = new SqlConnection(connectingUser.userConnectionString))
                    {
                        string query = "SELECT VCHRNO FROM invmain WHERE REFBILL =@REFBILL";

                        if (!string.IsNullOrEmpty(con.ExecuteScalar<string>(query, new { REFBILL = TrnMain.REFBILL })))
                        {
                            return BadRequest(Newtonsoft.Json.JsonConvert.SerializeObject("Ref number " + TrnMain.REFBILL + " already exist."));

                        }
                    }
                }
                // For OP vouchers, the combination of REFBILL and BATCHNO may appear only once in
                // rmd_ordermain.
                if (TrnMain.VoucherType == VoucherTypeEnum.OP)
                {
                    using (var con = new SqlConnection(connectingUser.userConnectionString))
                    {

                        if (!string.IsNullOrEmpty(con.ExecuteScalar<string>("SELECT VCHRNO FROM rmd_ordermain WHERE REFBILL=@REFBILL AND BATCHNO=@BATCHNO", new { REFBILL = TrnMain.REFBILL, BATCHNO = TrnMain.BATCHNO })))
                        {
                            return BadRequest(Newtonsoft.Json.JsonConvert.SerializeObject("Sales Order is already created for this bill :" + TrnMain.REFBILL));

                        }
                    }
                }
                // For GRN vouchers the rule is the same as for purchase invoices, checked against
                // GRNMAIN: one REFBILL per party, with the voucher itself excluded in EDIT mode.
                if (TrnMain.VoucherType == VoucherTypeEnum.GRN)
                {
                    using (var con = new SqlConnection(connectingUser.userConnectionString))
                    {
                        string query = "SELECT VCHRNO FROM GRNMAIN WHERE REFBILL =@REFBILL AND PARAC=@PARAC ";
                        if (TrnMain.Mode.ToUpper() == "EDIT")
                        {
                            query += " AND VCHRNO NOT Like @VCHRNO";
                        }
                        if (!string.IsNullOrEmpty(con.ExecuteScalar<string>(query, new { REFBILL = TrnMain.REFBILL, PARAC = TrnMain.PARAC, VCHRNO = TrnMain.VCHRNO })))
                        {
                            return BadRequest(Newtonsoft.Json.JsonConvert.SerializeObject("Invoice number " + TrnMain.REFBILL + " already exist for " + TrnMain.BILLTO));

                        }
                    }

                }

                // A DN is locked once PURMAIN holds a voucher starting with DN whose REFBILL
                // equals this voucher's own number. The test runs in every mode, although the
                // message speaks of editing.
                if (TrnMain.VoucherType == VoucherTypeEnum.DN)
                {
                    using (var con = new SqlConnection(connectingUser.userConnectionString))
                    {
                        if (!string.IsNullOrEmpty(con.ExecuteScalar<string>("SELECT REFBILL FROM PURMAIN WHERE REFBILL=@VCHRNO and VCHRNO LIKE 'DN%'", new { VCHRNO = TrnMain.VCHRNO })))
                        {
                            return BadRequest(Newtonsoft.Json.JsonConvert.SerializeObject("Cannot edit " + TrnMain.VCHRNO + ". DN is already created for this bill."));

                        }
                    }
                }
                // A DN cancel is refused when the bill already has a DN-prefixed voucher in
                // PURMAIN or a DQ-prefixed cancel in INVMAIN. DQ is the prefix the rebuild below
                // gives to DNCANCEL vouchers.
                if (TrnMain.VoucherType == VoucherTypeEnum.DNCANCEL)
                {
                    using (var con = new SqlConnection(connectingUser.userConnectionString))
                    {
                        if (!string.IsNullOrEmpty(con.ExecuteScalar<string>("SELECT REFBILL FROM PURMAIN WHERE REFBILL=@REFBILL and VCHRNO LIKE 'DN%'", new { REFBILL = TrnMain.REFBILL })))
                        {
                            return BadRequest(Newtonsoft.Json.JsonConvert.SerializeObject("Cannot cancel " + TrnMain.REFBILL + ". DN is already created for this bill."));

                        }
                        if (!string.IsNullOrEmpty(con.ExecuteScalar<string>("SELECT REFBILL FROM INVMAIN WHERE REFBILL=@REFBILL and VCHRNO LIKE 'DQ%'", new { REFBILL = TrnMain.REFBILL })))
                        {
                            return BadRequest(Newtonsoft.Json.JsonConvert.SerializeObject((TrnMain.REFBILL + " is already cancelled.")));

                        }
                    }
                }
                // A proforma reverse is refused when a TI voucher already refers to the bill in
                // TRNMAIN, or a PQ reverse already exists in INVMAIN. PQ is the prefix the rebuild
                // gives to PROFORMAREVERSE vouchers.
                if (TrnMain.VoucherType == VoucherTypeEnum.PROFORMAREVERSE)
                {
                    using (var con = new SqlConnection(connectingUser.userConnectionString))
                    {
                        if (!string.IsNullOrEmpty(con.ExecuteScalar<string>("SELECT REFBILL FROM TRNMAIN WHERE REFBILL=@REFBILL and VCHRNO LIKE 'TI%'", new { REFBILL = TrnMain.REFBILL })))
                        {
                            return BadRequest(Newtonsoft.Json.JsonConvert.SerializeObject("Cannot cancel " + TrnMain.REFBILL + ". TI is already created for this bill."));

                        }
                        if (!string.IsNullOrEmpty(con.ExecuteScalar<string>("SELECT REFBILL FROM INVMAIN WHERE REFBILL=@REFBILL and VCHRNO LIKE 'PQ%'", new { REFBILL = TrnMain.REFBILL })))
                        {
                            return BadRequest(Newtonsoft.Json.JsonConvert.SerializeObject((TrnMain.REFBILL + " is already cancelled.")));

                        }
                    }
                }
                // The edit date, time and user are stamped for every mode, so new vouchers carry
                // them too. For the two rebuilt types below, these stamps are lost when the model
                // is replaced.
                TrnMain.EDATE = GlobalClass.GetServerDate();
                TrnMain.EDITTIME = GlobalClass.GetServerDateTime().ToString("hh-mm-ss");

                TrnMain.EditUser = connectingUser.user;
               


                // PROFORMAREVERSE and DNCANCEL vouchers are not built from the client's data. The
                // referenced INVMAIN header and its INVPROD rows become the new voucher. Rows held
                // in Main or Free Warehouse are left out by the product query.
                if (TrnMain.VoucherType == VoucherTypeEnum.PROFORMAREVERSE || TrnMain.VoucherType == VoucherTypeEnum.DNCANCEL)
                {

                    using (IDbConnection conn = new SqlConnection(ConnectionSting))
                    {
                        string SQLQUERY = @"SELECT [VCHRNO] ,[REFBILL],[DIVISION] ,[CHALANNO] ,[TRNDATE] ,[BSDATE] ,[TRNTIME] ,[TOTAMNT] ,[DCAMNT] ,[DCRATE] ,[VATAMNT] ,[NETAMNT] ,[ADVANCE] ,[TRNMODE] ,[BILLTO] ,[BILLTOADD] ,[TRNUSER] ,[VATBILL] ,[DELIVERYDATE] ,[DELIVERYTIME] ,[ORDERS] ,[REFORDBILL] ,[INDDIS] ,[CREBATE] ,[CREDIT] ,[DUEDATE] ,[TRNAC] ,[PARAC] ,[PARTRNAMNT] ,[RETTO] ,[REFBILL] ,[CHEQUENO] ,[CHEQUEDATE] ,[REMARKS] ,[POST] ,[POSTUSER] ,[FPOSTUSER] ,[TERMINAL] ,[SHIFT] ,[EXPORT] ,[CHOLDER] ,[CARDNO] ,[EditUser] ,[MEMBERNO] ,[MEMBERNAME] ,[EDITED] ,[TAXABLE] ,[NONTAXABLE] ,[VMODE] ,[BILLTOTEL] ,[BILLTOMOB] ,[TRN_DATE] ,[BS_DATE] ,[STAX] ,[TOTALCASH] ,[TOTALCREDIT] ,[TOTALCREDITCARD] ,[TOTALGIFTVOUCHER] ,[TENDER] ,[CHANGE] ,[CardTranID] ,[ReturnVchrID] ,[TranID] ,[VoucherStatus] ,[PRESCRIBEBY] ,[DISPENSEBY] ,[RECEIVEBY]
                    ,[Edate] ,[STATUS] ,[CONFIRMEDBY] ,[CONFIRMEDTIME] ,[PhiscalID] ,[Stamp] ,[ROUNDOFF] ,[Customer_Count] ,[DBUSER] 
                        ,[HOSTID] ,[VNUM] ,[TOTALREBATE] ,[DISVALUE] ,[STAXVALUE] ,[TOTALFLATDISCOUNT] ,[TOTALINDDISCOUNT] ,[TOTALLOYALTY] ,[TOTALPROMOTION] 
                        ,[NETWITHOUTROUNDOFF] ,[COSTCENTER] ,[guid] ,[JOBNO] ,[MWAREHOUSE] ,[POSTID] ,[BRANCH] ,[COMPANYID] ,[INVOICETYPE] ,[CUS_FIX_DISCOUNT_PER] ,
                        [SALESMAN] ,[SALESMANID] ,[pcl] ,[TOTALPRIMARYDISCOUNT] ,[TOTALSECONDARYDISCOUNT] ,[TOTALLIQUIDATIONDISCOUNT] ,[TOTALQPSDISCOUNT] ,[CNDN_MODE],[ROUTECODE],[ROUTENAME] 
                        FROM [dbo].[INVMAIN] where VCHRNO=@VCHRNO";

                        string SQLQUERY1 = @"SELECT [VCHRNO],[CHALANNO],[DIVISION],[MCODE],[UNIT],[Quantity],[RealQty],[AltQty],[RATE],[AMOUNT],[DISCOUNT],[VAT],[REALRATE],
                        [EXPORT],[IDIS],[OPQTY],[REALQTY_IN],[ALTQTY_IN],[WAREHOUSE],[REFBILLQTY],[SPRICE],[EXPDATE],[REFOPBILL],[ALTUNIT],[TRNAC],[PRATE],[VRATE],[ALTRATE],[VPRATE],[VSRATE]
                        ,[TAXABLE],[NONTAXABLE],[INVRATE],[EXRATE],[NCRATE],[CRATE],[SNO],[CUSTOM],[WEIGHT],[DRATE],[CARTON],[INVOICENO],[ISSUENO],[BC],[GENERIC]
                        ,[BATCH],[MFGDATE],[MANUFACTURER],[SERVICETAX],[BCODEID],[SALESMANID],[PhiscalID],[STAMP],[ITEMDESC],[DNID],[PROMOTION],[LOYALTY]
                        ,[INDDISCOUNT],[FLATDISCOUNT],[NETAMOUNT],[ADDTIONALROW],[COSTCENTER],[ISVAT],[PRODCONDITION],[PRODMODE],[ITEMTYPE],[RECEIVEDTYPE]
                        ,[REMARKS],[ISSERVICECHARGE],[SCHEMESAPPLIED],[PrimaryDiscount],[PrimaryDiscountRate],[SecondaryDiscount],[LiquiditionDiscount],[GSTRATE],[INDDISCOUNTRATE]
                        ,[COMPANYID],[MRP],[ALTERNATEQUANTIY],[ALTCONFACTOR],[FREEQTY],[BATCHID] FROM [dbo].INVPROD WHERE VCHRNO=@REFBILL and WAREHOUSE <> 'Main Warehouse'and WAREHOUSE <>'Free Warehouse'";
                        // Each remaining product row is moved back to "Free Warehouse" when it has
                        // FREEQTY above 0, and to "Main Warehouse" otherwise. For example, a row
                        // in "Proforma Warehouse" with FREEQTY 2 goes to "Free Warehouse".
                        var PURPRODROW = conn.Query<TrnProd>(SQLQUERY1, new { REFBILL = TrnMain.REFBILL }, buffered: true).ToList();
                        // The header row must exist. If no INVMAIN row matches REFBILL, mainRow is
                        // null, the assignments below throw, and the outer catch answers
                        // BadRequest.
                        var mainRow = conn.Query<TrnMainBaseModel>(SQLQUERY, new { VCHRNO = TrnMain.REFBILL }, buffered: true).FirstOrDefault();
                        foreach (TrnProd trnprod in PURPRODROW)
                        {

                            if (trnprod.FREEQTY > 0)
                            {
                                trnprod.WAREHOUSE = "Free Warehouse";
                            }
                            else
                            {
                                trnprod.WAREHOUSE = "Main Warehouse";
                            }

                        }

                        if (TrnMain.VoucherType == VoucherTypeEnum.PROFORMAREVERSE)
                        {
                            mainRow.VoucherType = VoucherTypeEnum.PROFORMAREVERSE;
                            mainRow.VoucherPrefix = "PQ";
                        }
                        else
                        {
                            mainRow.VoucherType = VoucherTypeEnum.DNCANCEL;
                            mainRow.VoucherPrefix = "DQ";

                        }


                        // The loaded header is saved as a NEW voucher. Only guid and REFBILL are
                        // carried over from the request, so the save creates a new record that
                        // points at the original.
                        mainRow.Mode = "NEW";
                        mainRow.guid = TrnMain.guid;
                        mainRow.REFBILL = TrnMain.REFBILL;

                        // From here on TrnMain is the loaded row. Every other field the client
                        // sent, and everything set on the old object above, is gone. The captured
                        // comp value still comes from the client.
                        TrnMain = mainRow;

                        TrnMain.ProdList = new System.Collections.ObjectModel.ObservableCollection<TrnProd>(PURPRODROW);




                    }

                }



                // The validator is built only now, after every replacement of TrnMain, so it works
                // on the final model object.
                var TrnValidator = new TransactionValidator(TrnMain, connectingUser);
                string message = "";
                // Proforma invoices and PROFORMALPCANCEL vouchers are dated with today's server
                // date regardless of earlier choices.
                if (TrnMain.VoucherType == VoucherTypeEnum.PROFORMAINVOICE || TrnMain.VoucherType == VoucherTypeEnum.PROFORMALPCANCEL)
                {
                    TrnMain.TRNDATE = DateTime.Now.Date;
                }

                // COMPANYID becomes the user's branch for every type except PROFORMAREVERSE. That
                // type keeps the COMPANYID loaded from the original INVMAIN row; DNCANCEL loads
                // the same way but is overwritten here.
                if (TrnMain.VoucherType != VoucherTypeEnum.PROFORMAREVERSE)
                {
                    TrnMain.COMPANYID = await BranchHelpers.GetUserBranchId(connectingUser);
                }


                // From here on AdditionalObj is guaranteed non-null, which the RETURNTYPE and
                // CREATION_TYPE reads further down rely on.
                if (TrnMain.AdditionalObj == null)
                {
                    TrnMain.AdditionalObj = new TrnMain_AdditionalInfo();
                }


                // The date check passes its reason back through the ref message. A date outside
                // the accepted range ends the request with that message before the transaction
                // check runs.
                bool isDateInproperrange = TrnValidator.ValidateTrnDate(TrnMain.TRNDATE, TrnMain.VoucherType, TrnMain.VoucherPrefix, ref message, TrnMain.DIVISION, TrnMain.PhiscalID);

                if (!isDateInproperrange)
                {
                    return BadRequest(Newtonsoft.Json.JsonConvert.SerializeObject(message));
                }

                // The transaction check's result is only inspected further down. The steps in
                // between still run when validation fails, including creating the Proforma
                // Warehouse row.
                FunctionResponse res = TrnValidator.ValidateTransaction();
                // Proforma invoices get INVOICETYPE "INVBASEPERFORMA" and the header warehouse
                // "Proforma Warehouse". That warehouse is created in rmd_warehouse from the user's
                // company address, initial and id if no row by that name exists yet.
                if (TrnMain.VoucherType == VoucherTypeEnum.PROFORMAINVOICE)
                {
                    using (var conn2 = new SqlConnection(connectingUser.userConnectionString))
                    {
                        TrnMain.INVOICETYPE = "INVBASEPERFORMA";
                        var warehouse = conn2.QueryFirstOrDefault("select top 1 Name from rmd_warehouse where Name = 'Proforma Warehouse'");
                        if (warehouse == null)
                        {
                            var sysComp = connectingUser.userProfile.CompanyInfo;
                            conn2.Query("insert into rmd_warehouse(NAME,ADDRESS,ISDEFAULT,DIVISION,WarehouseType,COMPANYID,STATUS,STAMP)values\r\n" +
                                        "('Proforma Warehouse',@ADDRESS,'T',@INITIAL,'sellable',@COMPANYID,1,getdate())", new { ADDRESS = sysComp.ADDRESS, INITIAL = sysComp.INITIAL, COMPANYID = sysComp.COMPANYID });
                        }
                        TrnMain.MWAREHOUSE = "Proforma Warehouse";
                    }
                }

                // For VR vouchers the detail list combines the product rows with the consumption
                // rows, with ProdList first. ConsumptionProdList must not be null here.
                if (TrnMain.VoucherType == VoucherTypeEnum.VR)
                {
                    var prodWithDetail = new List<TrnProd>(TrnMain.ProdList);
                    prodWithDetail.AddRange(TrnMain.ConsumptionProdList);
                    TrnMain.ProdListWithDetailInfo = new System.Collections.ObjectModel.ObservableCollection<TrnProd>(prodWithDetail);

                }
                // For these stock-moving types, every product row gets a warehouse and free
                // quantities get their own handling. Afterwards a JSON copy of the rows becomes
                // the detail list.
                if (TrnMain.VoucherType == VoucherTypeEnum.PURCHASEINVOICE || TrnMain.VoucherType == VoucherTypeEnum.TANSFERVOUCHER || TrnMain.VoucherType == VoucherTypeEnum.SALESRETURN || TrnMain.VoucherType == VoucherTypeEnum.CREDITNOTE || TrnMain.VoucherType == VoucherTypeEnum.DAMAGE ||
                   TrnMain.VoucherType == VoucherTypeEnum.PX || TrnMain.VoucherType == VoucherTypeEnum.DNR || TrnMain.VoucherType == VoucherTypeEnum.CHALAN || TrnMain.VoucherType == VoucherTypeEnum.ESEWAREQUEST || TrnMain.VoucherType == VoucherTypeEnum.EXE || TrnMain.VoucherType == VoucherTypeEnum.ADJUSTMENT
                   || TrnMain.VoucherType == VoucherTypeEnum.OPENING || TrnMain.VoucherType == VoucherTypeEnum.SALESINVOICE || TrnMain.VoucherType == VoucherTypeEnum.SALESRETURN || TrnMain.VoucherType == VoucherTypeEnum.DEBITNOTE || TrnMain.VoucherType == VoucherTypeEnum.GRNCANCEL
                   || TrnMain.VoucherType == VoucherTypeEnum.PROFORMAINVOICE || TrnMain.VoucherType == VoucherTypeEnum.PROFORMAREVERSE || TrnMain.VoucherType == VoucherTypeEnum.DCN
                   || TrnMain.VoucherType == VoucherTypeEnum.GRN || TrnMain.VoucherType == VoucherTypeEnum.PROFORMARETURNCANCEL || TrnMain.VoucherType == VoucherTypeEnum.RR
                   || TrnMain.VoucherType == VoucherTypeEnum.EXPIRY || TrnMain.VoucherType == VoucherTypeEnum.DN || TrnMain.VoucherType == VoucherTypeEnum.DNCANCEL)
                {
                    // Credit notes write to the counter's warehouse from the user profile rather
                    // than the warehouse the client sent.
                    if (TrnMain.VoucherType == VoucherTypeEnum.CREDITNOTE)
                    {
                        TrnMain.MWAREHOUSE = connectingUser.userProfile.userWarehouse;//To Write Warehouse OF Counter When we Enable dynamic warehouse
                    }
                    foreach (var p in TrnMain.ProdList)
                    {

                        // Rows of rebuilt PROFORMAREVERSE and DNCANCEL vouchers keep the
                        // warehouses assigned during the rebuild. Every other type is re-assigned
                        // here.
                        if (TrnMain.VoucherType != VoucherTypeEnum.PROFORMAREVERSE && TrnMain.VoucherType != VoucherTypeEnum.DNCANCEL)
                        {
                            // Rows with FREEQTY above 0 go to a free-stock warehouse and the rest
                            // to the header warehouse. Credit notes use the counter warehouse.
                            // Debit notes use "DN FreeWarehouse" for free rows. A sales return
                            // whose header warehouse is anything but MAIN WAREHOUSE (any case)
                            // sends free rows to "Nonsellable Free Warehouse". Everything else
                            // uses "Free Warehouse".
                            if (TrnMain.VoucherType == VoucherTypeEnum.CREDITNOTE)
                            {
                                p.WAREHOUSE = p.FREEQTY > 0 ? "Free Warehouse" : connectingUser.userProfile.userWarehouse;

                            }
                            else if (TrnMain.VoucherType == VoucherTypeEnum.DEBITNOTE)
                            {
                                p.WAREHOUSE = p.FREEQTY > 0 ? "DN FreeWarehouse" : TrnMain.MWAREHOUSE;
                            }
							else if (TrnMain.VoucherType == VoucherTypeEnum.SALESRETURN && TrnMain.MWAREHOUSE.ToUpper() != "MAIN WAREHOUSE")
                            {
                                p.WAREHOUSE = p.FREEQTY > 0 ? "Nonsellable Free Warehouse" : TrnMain.MWAREHOUSE;

                            }
                            else
                            {
                                p.WAREHOUSE = p.FREEQTY > 0 ? "Free Warehouse" : TrnMain.MWAREHOUSE;
                            }
                            // With IsCalnevioDMS or IsWelleroBreweryDMS on, sales invoice and
                            // sales return rows that have a REFBILL take the batch of the newest
                            // stocksummary entry for the item that still has stock above 0. A
                            // separate connection and query is made per product row. When no such
                            // entry exists, the client's batch is kept.
                            if (connectingUser.systemsettings.IsCalnevioDMS == 1 || connectingUser.systemsettings.IsWelleroBreweryDMS == 1)
                            {
                                if (TrnMain.VoucherType == VoucherTypeEnum.SALESINVOICE || TrnMain.VoucherType == VoucherTypeEnum.SALESRETURN)
                                {
                                    var ReferenceNo = TrnMain.REFBILL;
                                   
                                    if (ReferenceNo != null)
                                    {
                                        using (var con = new SqlConnection(connectingUser.userConnectionString))
                                        {
                                            var result = await con.QueryFirstOrDefaultAsync<GETINVPROD_SUMMARY>("select top 1 BATCH,BATCHID From stocksummary where mcode = @mcode and stock > 0 order by STAMP desc ",new { mcode = p.MCODE});
                                            if(result!=null)
                                            {
                                             p.BATCH = result.BATCH;
                                             p.BATCHID = result.BATCHID; 
                                            }
                                            else
                                            {
                                                p.BATCH = p.BATCH;
                                                p.BATCHID = p.BATCHID;
                                            }

                                        }
                                    }
                                }
                            }
                        }


                        // Free rows carry only quantity, at zero rate. Outgoing types put FREEQTY
                        // in RealQty and zero REALQTY_IN; incoming types do the reverse. Quantity
                        // always becomes FREEQTY, and RATE and PRATE become 0 for any type that
                        // reaches here. Example: a sales invoice row with FREEQTY 5 ends with
                        // RealQty 5, REALQTY_IN 0, Quantity 5 and both rates 0.
                        if (p.WAREHOUSE == "Free Warehouse" || p.WAREHOUSE == "DN FreeWarehouse")
                        {
                            if (TrnMain.VoucherType == VoucherTypeEnum.SALESINVOICE || TrnMain.VoucherType == VoucherTypeEnum.PURCHASERETURN || TrnMain.VoucherType == VoucherTypeEnum.PROFORMAINVOICE || TrnMain.VoucherType == VoucherTypeEnum.DEBITNOTE)
                            {
                                p.RealQty = p.FREEQTY;
                                p.REALQTY_IN = 0;

                            }
                            else if (TrnMain.VoucherType == VoucherTypeEnum.PURCHASEINVOICE || TrnMain.VoucherType == VoucherTypeEnum.MR || TrnMain.VoucherType == VoucherTypeEnum.OPENING || TrnMain.VoucherType == VoucherTypeEnum.SALESRETURN)
                            {
                                p.REALQTY_IN = p.FREEQTY;
                                p.RealQty = 0;

                            }



                            p.PRATE = 0;
                            p.Quantity = p.FREEQTY;
                            p.RATE = 0;



                        }
                    }
                    // The JSON round trip creates new TrnProd objects, so the detail list is a
                    // separate copy of the adjusted rows rather than the same instances.
                    var itemListString = Newtonsoft.Json.JsonConvert.SerializeObject(TrnMain.ProdList);
                    var itemList = Newtonsoft.Json.JsonConvert.DeserializeObject<List<TrnProd>>(itemListString);
                    TrnMain.ProdListWithDetailInfo = new System.Collections.ObjectModel.ObservableCollection<TrnProd>(itemList);



                }

                // When editing an ADJUSTMENT or EXPIRY voucher, the edited batch list is merged
                // into the product rows using the system settings.
                if (TrnMain.VoucherType == VoucherTypeEnum.ADJUSTMENT || TrnMain.VoucherType == VoucherTypeEnum.EXPIRY)
                {
                    if (TrnMain.Mode.ToUpper() == "EDIT")
                    {
                        TrnMain.CombineEditedBatchListWithProd(connectingUser.systemsettings);
                    }
                }

                // The DN header warehouse becomes "DN Warehouse" only after the product loop, so
                // the rows already carry the warehouse set before this point.
                if (TrnMain.VoucherType == VoucherTypeEnum.DN)
                {
                    TrnMain.MWAREHOUSE = "DN Warehouse";
                }

                // With account-based branch transfer enabled, the party becomes the receiving
                // branch's ledger account from DIVISION. CHALAN looks the branch up by the INITIAL
                // in BILLTOADD, ESEWAREQUEST by the INITIAL in BILLTO. An unknown initial is
                // refused with a raw, not JSON-encoded, message.
                if (TrnMain.VoucherType == VoucherTypeEnum.ESEWAREQUEST || TrnMain.VoucherType == VoucherTypeEnum.CHALAN)
                {
                    // Stock Transfer between Branch start here
                    if (connectingUser.systemsettings.EnableAcBaseBranchTransfer == 1)
                    {
                        string BranchAcId = "";
                        string query = "select ACID from DIVISION where INITIAL =@INITIAL";
        
                       

                        using (IDbConnection con = new SqlConnection(ConnectionSting))
                        {
                            if (TrnMain.VoucherType == VoucherTypeEnum.CHALAN)
                            {
                                BranchAcId = con.ExecuteScalar<string>(query, new { INITIAL = TrnMain.BILLTOADD });
                                if (string.IsNullOrEmpty(BranchAcId))
                                {
                                    return BadRequest("Division Acid is not Found");
                                }
                                TrnMain.PARAC = BranchAcId;
                            }
                            else
                            {
                                BranchAcId = con.ExecuteScalar<string>(query, new { INITIAL = TrnMain.BILLTO });
                                if (string.IsNullOrEmpty(BranchAcId))
                                {
                                    return BadRequest("Division Acid is not Found");
                                }
                                TrnMain.PARAC = BranchAcId;
                            }

                        }
                    }


                }


                // The save only happens when ValidateTransaction returned status "ok". Otherwise
                // the validator's result is sent back as the error.
                if (res.status == "ok")
                {
                    // PrepareTranList runs for every voucher type once validation passes, before
                    // batch preparation and before the save flags are chosen.
                    TrnMain.PrepareTranList(connectingUser.systemsettings);
                    if (TrnMain.Mode.ToUpper() == "NEW" || TrnMain.Mode.ToUpper() == "EDIT")
                    {
                        // With batches enabled, batches are prepared for purchase invoices, DNR,
                        // OPENING, VR production returns, and sales returns. Sales returns qualify
                        // when REFBILLCOMPULSORINCNOTE is 0 or the return is manual. A purchase
                        // invoice whose REFBILL already appears as a REFNO in POS_NOTIFICATION
                        // keeps the batches it arrived with.
                        if (TrnMain.VoucherType == VoucherTypeEnum.PURCHASEINVOICE || TrnMain.VoucherType == VoucherTypeEnum.DNR || TrnMain.VoucherType == VoucherTypeEnum.OPENING || (TrnMain.VoucherType == VoucherTypeEnum.VR && TrnMain.AdditionalObj.RETURNTYPE?.ToLower() == "production") || (TrnMain.VoucherType == VoucherTypeEnum.SALESRETURN && (connectingUser.systemsettings.REFBILLCOMPULSORINCNOTE == 0 || TrnMain.DOMANUALSALESRETURN == 1)))
                        {
                            if (connectingUser.systemsettings.EnableBatch == 1)
                            {
                                //This condition is made cause system cannot find REFBILL of online purchase invoice
                                if (TrnMain.VoucherType == VoucherTypeEnum.PURCHASEINVOICE)
                                {
                                    using (IDbConnection conn = new SqlConnection(ConnectionSting))
                                    {
                                        string query = @"select REFNO from POS_NOTIFICATION where REFNO =@REFBILL";
                                        string res10 = conn.ExecuteScalar<string>(query, new { REFBILL = TrnMain.REFBILL });
                                        if (string.IsNullOrEmpty(res10))
                                        {
                                            TrnMain.PrepareBatch();
                                        }
                                    }
                                }
                                else
                                {
                                    TrnMain.PrepareBatch();
                                }
                            }
                        }
                        // Without batches, the item code becomes the batch under the DMS settings.
                        // Here sales returns qualify only when REFBILLCOMPULSORINCNOTE is 0. For
                        // purchase invoices not found in POS_NOTIFICATION, IsWelleroBreweryDMS
                        // takes priority over IsCalnevioDMS. Other qualifying types react only to
                        // IsCalnevioDMS.
                        if (TrnMain.VoucherType == VoucherTypeEnum.PURCHASEINVOICE || TrnMain.VoucherType == VoucherTypeEnum.DNR || TrnMain.VoucherType == VoucherTypeEnum.OPENING || (TrnMain.VoucherType == VoucherTypeEnum.VR && TrnMain.AdditionalObj.RETURNTYPE?.ToLower() == "production") || (TrnMain.VoucherType == VoucherTypeEnum.SALESRETURN && connectingUser.systemsettings.REFBILLCOMPULSORINCNOTE == 0))
                        {
                            if (connectingUser.systemsettings.EnableBatch == 0)
                            {
                                //This condition is made cause system cannot find REFBILL of online purchase invoice
                                if (TrnMain.VoucherType == VoucherTypeEnum.PURCHASEINVOICE)
                                {
                                    using (IDbConnection conn = new SqlConnection(ConnectionSting))
                                    {
                                        string query = @"select REFNO from POS_NOTIFICATION where REFNO =@REFBILL";
                                        string res10 = conn.ExecuteScalar<string>(query, new { REFBILL = TrnMain.REFBILL });
                                        if (string.IsNullOrEmpty(res10))
                                        {
                                            if (connectingUser.systemsettings.IsWelleroBreweryDMS == 1)
                                            {
                                                TrnMain.PrepareItemCodeAsBatch(connectingUser.systemsettings.IsWelleroBreweryDMS);
                                            }
                                            else if (connectingUser.systemsettings.IsCalnevioDMS == 1)
                                            {
                                                TrnMain.PrepareItemCodeAsBatch(connectingUser.systemsettings.IsCalnevioDMS);
                                            }
                                        }
                                    }
                                }
                                else if (connectingUser.systemsettings.IsCalnevioDMS == 1)
                                {
                                    TrnMain.PrepareItemCodeAsBatch(connectingUser.systemsettings.IsCalnevioDMS);
                                }
                            }
                        }

                        // The detail list is copied again after batch preparation. In NEW or EDIT
                        // mode it therefore reflects the final batches, replacing the copy taken
                        // earlier.
                        var itemListString = Newtonsoft.Json.JsonConvert.SerializeObject(TrnMain.ProdList);
                        var itemList = Newtonsoft.Json.JsonConvert.DeserializeObject<List<TrnProd>>(itemListString);
                        TrnMain.ProdListWithDetailInfo = new System.Collections.ObjectModel.ObservableCollection<TrnProd>(itemList);
                    }


                    // A fresh data-access object is bound to the final TrnMain. The user is passed
                    // to SaveData directly instead of through conUser.
                    TrnmainSaveAndLoad TrnDataAccess = new TrnmainSaveAndLoad(TrnMain);
                    TrnDataAccess.ConnString = ConnectionSting;

                    // The switch decides which parts SaveData writes: product rows, ledger rows,
                    // product summary, recipe, journal and voucher status. DoUpdateVoucherStatus
                    // is set only when VoucherStatus is non-empty. A type without a case throws,
                    // and the outer catch returns that message as BadRequest.
                    switch (TrnMain.VoucherType)
                    {
                        // A purchase invoice saves products, ledger and product summary. A
                        // purchase return saves products and ledger but no summary.
                        case VoucherTypeEnum.PURCHASEINVOICE:
                            TrnDataAccess.DoSaveProd = true;
                            TrnDataAccess.DoSaveTran = true;
                            TrnDataAccess.DoSaveProdSummary = true;
                            break;
                        case VoucherTypeEnum.PURCHASERETURN:
                            TrnDataAccess.DoSaveProd = true;
                            TrnDataAccess.DoSaveTran = true;
                            break;
                        // Debit notes and DX, like DN below, skip product rows when the voucher is
                        // account-based, while ledger and summary are always written.
                        case VoucherTypeEnum.DEBITNOTE:
                        case VoucherTypeEnum.DX:
                            if (!TrnMain.IsAccountBase)
                            {
                                TrnDataAccess.DoSaveProd = true;
                            }
                            TrnDataAccess.DoSaveTran = true;
                            TrnDataAccess.DoSaveProdSummary = true;
                            break;
                        case VoucherTypeEnum.DN:
                            if (!TrnMain.IsAccountBase)
                            {
                                TrnDataAccess.DoSaveProd = true;
                            }
                            TrnDataAccess.DoSaveTran = true;
                            TrnDataAccess.DoSaveProdSummary = true;
                            break;
                        // EXE and sales-type vouchers also write the recipe. A status update is
                        // requested only when VoucherStatus is non-empty.
                        case VoucherTypeEnum.EXE:
                            TrnDataAccess.DoSaveProd = true;
                            TrnDataAccess.DoSaveTran = true;
                            TrnDataAccess.DoSaveReceipe = true;
                            TrnDataAccess.DoSaveProdSummary = true;
                            if (!string.IsNullOrEmpty(TrnMain.VoucherStatus))
                            {
                                TrnDataAccess.DoUpdateVoucherStatus = true;
                            }

                            break;
						case VoucherTypeEnum.SALESINVOICE:
                        case VoucherTypeEnum.CREDITNOTE:
                            TrnDataAccess.DoSaveProd = true;
                            TrnDataAccess.DoSaveTran = true;
                            TrnDataAccess.DoSaveReceipe = true;
                            TrnDataAccess.DoSaveProdSummary = true;
                            if (!string.IsNullOrEmpty(TrnMain.VoucherStatus))
                            {
                                TrnDataAccess.DoUpdateVoucherStatus = true;
                            }

                            break;
                        // A purchase return cancel is stored with STATUS 1. After the save, the
                        // referenced voucher is marked with status 1 as well.
                        case VoucherTypeEnum.PURCHASERETURNCANCEL:
                            TrnDataAccess.DoSaveProd = true;
                            TrnDataAccess.DoSaveTran = true;
                            TrnDataAccess.DoSaveReceipe = true;
                            TrnMain.STATUS = 1;
                            if (!string.IsNullOrEmpty(TrnMain.VoucherStatus))
                            {
                                TrnDataAccess.DoUpdateVoucherStatus = true;
                            }
                            break;
                        // Sales returns and RR follow the debit-note pattern: account-based
                        // vouchers keep their ledger and summary but write no product rows.
                        case VoucherTypeEnum.SALESRETURN:
                        case VoucherTypeEnum.RR:
                            if (!TrnMain.IsAccountBase)
                            {
                                TrnDataAccess.DoSaveProd = true;
                            }
                            TrnDataAccess.DoSaveTran = true;
                            TrnDataAccess.DoSaveProdSummary = true;
                            if (!string.IsNullOrEmpty(TrnMain.VoucherStatus))
                            {
                                TrnDataAccess.DoUpdateVoucherStatus = true;
                            }
                            break;
                        case VoucherTypeEnum.MR:
                            TrnDataAccess.DoSaveProd = true;
                            TrnDataAccess.DoSaveTran = true;
                            if (!string.IsNullOrEmpty(TrnMain.VoucherStatus))
                            {
                                TrnDataAccess.DoUpdateVoucherStatus = true;
                            }
                            break;
                        // Receipt and payment vouchers write ledger rows and the journal. Journal
                        // and contra vouchers write ledger rows only.
                        case VoucherTypeEnum.RECEIPTVOUCHER:
                            TrnDataAccess.DoSaveTran = true;
                            TrnDataAccess.DoSaveRmdJournal = true;
                            break;
                        case VoucherTypeEnum.PAYMENTVOUCHER:
                            TrnDataAccess.DoSaveTran = true;
                            TrnDataAccess.DoSaveRmdJournal = true;
                            break;
                        case VoucherTypeEnum.JOURNALVOUCHER:
                            TrnDataAccess.DoSaveTran = true;
                            break;
                        case VoucherTypeEnum.CONTRAVOUCHER:
                            TrnDataAccess.DoSaveTran = true;
                            break;
                        // Stock-only vouchers write products and summary with no ledger posting.
                        case VoucherTypeEnum.ADJUSTMENT:
                        case VoucherTypeEnum.OPENING:
                        case VoucherTypeEnum.EXPIRY:
                        case VoucherTypeEnum.TANSFERVOUCHER:
                            TrnDataAccess.DoSaveProd = true;
                            TrnDataAccess.DoSaveTran = false;
                            TrnDataAccess.DoSaveProdSummary = true;
                            break;
                        // Branch transfers post ledger rows only when account-based transfer is
                        // on, matching the PARAC resolved from DIVISION above.
                        case VoucherTypeEnum.ESEWAREQUEST:
                            TrnDataAccess.DoSaveProd = true;
                            TrnDataAccess.DoSaveProdSummary = true;
                            if (!string.IsNullOrEmpty(TrnMain.VoucherStatus))
                            {
                                TrnDataAccess.DoUpdateVoucherStatus = true;
                            }
                            if (connectingUser.systemsettings.EnableAcBaseBranchTransfer == 1)
                            {
                                TrnDataAccess.DoSaveTran = true;
                            }
                            break;
                        case VoucherTypeEnum.CHALAN:
                            TrnDataAccess.DoSaveProd = true;
                            TrnDataAccess.DoSaveProdSummary = true;
                            if (connectingUser.systemsettings.EnableAcBaseBranchTransfer == 1)
                            {
                                TrnDataAccess.DoSaveTran = true;
                            }
                            break;
                        case VoucherTypeEnum.DO:
                            TrnDataAccess.DoSaveProd = true;
                            break;
                        case VoucherTypeEnum.FINISHEDGOODS:
                            TrnDataAccess.DoSaveProd = true;
                            break;
                        case VoucherTypeEnum.APPROVALOUT:
                            TrnDataAccess.DoSaveProd = true;
                            break;
                        case VoucherTypeEnum.GRNCANCEL:
                            TrnDataAccess.DoSaveProd = true;
                            TrnDataAccess.DoSaveProdSummary = true;
                            break;
                        case VoucherTypeEnum.PURCHASEORDER:
                            TrnDataAccess.DoSaveProd = true;
                            TrnDataAccess.DoSaveTran = false;
                            break;
                        case VoucherTypeEnum.OP:
                            TrnDataAccess.DoSaveProd = true;
                            TrnDataAccess.DoSaveTran = false;
                            break;
                        case VoucherTypeEnum.PROFORMAINVOICE:
                        case VoucherTypeEnum.PROFORMARETURN:
                            TrnDataAccess.DoSaveProd = true;
                            TrnDataAccess.DoSaveTran = false;
                            TrnDataAccess.DoSaveProdSummary = true;
                            break;
                        case VoucherTypeEnum.PROFORMALPCANCEL:
                            TrnDataAccess.DoSaveProd = true;
                            TrnDataAccess.DoSaveTran = false;
                            break;
                        case VoucherTypeEnum.SALESRETURNCANCEL:
                            TrnDataAccess.DoSaveProd = true;
                            TrnDataAccess.DoSaveTran = true;
                            break;
                        case VoucherTypeEnum.PROFORMAREVERSE:
                            TrnDataAccess.DoSaveProd = true;
                            TrnDataAccess.DoSaveTran = false;
                            TrnDataAccess.DoSaveProdSummary = true;
                            break;
                        case VoucherTypeEnum.DCN:
                            TrnDataAccess.DoSaveProd = true;
                            TrnDataAccess.DoSaveTran = false;
                            TrnDataAccess.DoSaveProdSummary = true;
                            break;
                        case VoucherTypeEnum.DNR:
                            TrnDataAccess.DoSaveProd = true;
                            TrnDataAccess.DoSaveTran = false;
                            TrnDataAccess.DoSaveProdSummary = true;
                            break;
                        case VoucherTypeEnum.REQUISITIONORDER:
                            TrnDataAccess.DoSaveProd = true;
                            break;
                        case VoucherTypeEnum.PX:
                            TrnDataAccess.DoSaveProd = true;
                            TrnDataAccess.DoSaveTran = false;
                            TrnDataAccess.DoSaveProdSummary = true;
                            break;
                        case VoucherTypeEnum.GRN:
                            TrnDataAccess.DoSaveProd = true;
                            break;
                        case VoucherTypeEnum.VR:
                            TrnDataAccess.DoSaveProd = true;
                            TrnDataAccess.DoSaveProdSummary = true;
                            break;
                        case VoucherTypeEnum.RECONCILEPROFORMA:
                            TrnDataAccess.DoSaveTran = false;
                            TrnDataAccess.DoSaveProdSummary = true;
                            TrnDataAccess.DoSaveProd = true;
                            break;
                        case VoucherTypeEnum.PROFORMARETURNCANCEL:
                            TrnDataAccess.DoSaveProd = true;
                            TrnDataAccess.DoSaveTran = false;
                            TrnDataAccess.DoSaveProdSummary = true;
                            break;
                        case VoucherTypeEnum.DNCANCEL:
                            TrnDataAccess.DoSaveProd = true;
                            TrnDataAccess.DoSaveTran = false;
                            TrnDataAccess.DoSaveProdSummary = true;
                            break;
                        // Any voucher type missing from this switch, for example one produced by a
                        // new enum member, cannot be saved and fails here.
                        default:
                            throw new Exception("VoucherType is not yet defined for save");
                    }

                    // res now holds the save result. From here on a failure is SaveData's failure
                    // rather than validation's.
                    res = TrnDataAccess.SaveData(connectingUser);

                    if (res.status == "ok")
                    {
                        var cc = connectingUser.userConnectionString;
                        // If the body carries an extra member, it is read as a list of
                        // VoucherStatus with the same null-ignoring settings and written as
                        // several statuses. Otherwise only the voucher's own VoucherStatus is
                        // written. Either way this runs whatever DoUpdateVoucherStatus was set to.
                        if ((param as Newtonsoft.Json.Linq.JObject).GetValue("extra") != null)
                        {
                            var voucherStatus = Newtonsoft.Json.JsonConvert.DeserializeObject<List<VoucherStatus>>((param as Newtonsoft.Json.Linq.JObject).GetValue("extra").ToString(), jss);
                            TrnDataAccess.UpdateMultiVoucherStatusToDatabase(cc, voucherStatus);
                         }
                        else
                        {
                            TrnDataAccess.UpdateVoucherStatusToDatabase(cc, TrnMain.VoucherStatus);
                        }
						
						
                        // The saved voucher's number, division and PhiscalID are read by
                        // reflection, so res.result must expose all three as properties. If one is
                        // missing or null, the exception lands in the outer catch after the
                        // voucher is already stored.
                        var resultRef = res.result;
                        var savedVoucherNo = resultRef.GetType().GetProperty("VCHRNO").GetValue(resultRef, null).ToString();
                        var savedVoucherDiv = resultRef.GetType().GetProperty("DIVISION").GetValue(resultRef, null).ToString();
                        var phisicalId = resultRef.GetType().GetProperty("PhiscalID").GetValue(resultRef, null).ToString();
                        // The stored voucher is reloaded for printing. ret is the success payload
                        // returned at the end, and also by the early return in the
                        // party-notification step.
                        ResultToPrint returnToPrint = TrnDataAccess.getSavedVoucher(savedVoucherNo, savedVoucherDiv, phisicalId);
                        FunctionResponse ret = new FunctionResponse { status = "ok", result = returnToPrint, result2 = res.result2, savedvchrno = savedVoucherNo };




                        // A purchase invoice tagged exactly "FTP" marks the master database's
                        // product sync rows for this invoice number as downloaded.
                        if (TrnMain.VoucherType == VoucherTypeEnum.PURCHASEINVOICE && TrnMain.tag == "FTP")
                        {
                            using (IDbConnection conn = new SqlConnection(connectingUser.MasterDBConnectionString))
                            {
                                string query = "UPDATE SAP_SYNC_ProductMaster SET ISDOWNLOADED=1 WHERE INVOICENO=@REFBILL";
                                conn.Execute(query, new { REFBILL = TrnMain.REFBILL });
                            }
                        }

                        // A purchase invoice tagged "fromsidomain" marks the matching notification
                        // in the master database as downloaded. The match is on REFNO equal to
                        // REFBILL and FROMCOMPANY equal to JOBNO.
                        if (TrnMain.VoucherType == VoucherTypeEnum.PURCHASEINVOICE && TrnMain.tag == "fromsidomain")
                        {
                            using (IDbConnection conn = new SqlConnection(connectingUser.MasterDBConnectionString))
                            {
                                string query = "UPDATE POS_NOTIFICATION SET ISDOWNLOADED=1 WHERE REFNO=@REFBILL AND FROMCOMPANY=@JOBNO";
                                conn.Execute(query, new { REFBILL = TrnMain.REFBILL, JOBNO = TrnMain.JOBNO });
                            }
                        }
                        // An OP voucher tagged "frompo" marks its notification the same way, with
                        // BATCHNO as the sending company.
                        if (TrnMain.VoucherType == VoucherTypeEnum.OP && TrnMain.tag == "frompo")
                        {
                            using (IDbConnection conn = new SqlConnection(connectingUser.MasterDBConnectionString))
                            {
                                string query = "UPDATE POS_NOTIFICATION SET ISDOWNLOADED=1 WHERE REFNO=@REFBILL AND FROMCOMPANY=@BATCHNO";
                                conn.Execute(query, new { REFBILL = TrnMain.REFBILL, BATCHNO = TrnMain.BATCHNO });
                            }
                        }
                        // A mobile purchase order saved as OP also marks its notification seen and
                        // approved. The match is narrowed to notifications sent to this company
                        // with type PURCHASEORDER_MOBILE. SendOrderTag is awaited inside the using
                        // block, before the next step.
                        if (TrnMain.VoucherType == VoucherTypeEnum.OP && TrnMain.tag == "PURCHASEORDER_MOBILE")
                        {

                            using (var conn = new SqlConnection(connectingUser.MasterDBConnectionString))
                            {
                                string query = "UPDATE POS_NOTIFICATION SET ISDOWNLOADED=1,ISSEEN=1,ISAPPROVED=1 WHERE REFNO=@REFBILL AND FROMCOMPANY=@BATCHNO AND TOCOMPANY=@COMPANYID AND TYPE='PURCHASEORDER_MOBILE'";
                                conn.Execute(query, new { REFBILL = TrnMain.REFBILL, BATCHNO = TrnMain.BATCHNO, COMPANYID = connectingUser.userProfile.CompanyInfo.COMPANYID });
                                await SendOrderTag(connectingUser, TrnMain.REFBILL);
                            }
                        }

                        // Sales and proforma invoices raised from an "SO" order mark that order's
                        // notification as downloaded and seen in the master database. The prefix
                        // test calls Substring(0, 2), so a non-null REFORDBILL shorter than two
                        // characters throws after the save.
                        if (TrnMain.VoucherType == VoucherTypeEnum.PROFORMAINVOICE || TrnMain.VoucherType == VoucherTypeEnum.SALESINVOICE)
                        {
                            //Make sales is ordered as uploaded to master 
                            if (TrnMain.REFORDBILL != null && TrnMain.REFORDBILL.Substring(0, 2) == "SO")
                            {
                                using (IDbConnection conn = new SqlConnection(connectingUser.MasterDBConnectionString))
                                {
                                    string query = "UPDATE POS_NOTIFICATION SET ISDOWNLOADED=1,ISSEEN=1 WHERE REFNO=@REFBILL";
                                    conn.Execute(query, new { REFBILL = TrnMain.REFORDBILL });
                                }
                            }
                        }

                        // A sales invoice whose REFBILL starts with "PP" marks the notification
                        // for that bill as downloaded and seen.
                        if (TrnMain.VoucherType == VoucherTypeEnum.SALESINVOICE && TrnMain.REFBILL != null && TrnMain.REFBILL.Substring(0, 2) == "PP")
                        {
                            //Make Counter sales is ordered as uploaded to master 
                            using (IDbConnection conn = new SqlConnection(connectingUser.MasterDBConnectionString))
                            {
                                string query = "UPDATE POS_NOTIFICATION SET ISDOWNLOADED=1,ISSEEN=1 WHERE REFNO=@REFBILL";
                                conn.Execute(query, new { REFBILL = TrnMain.REFBILL });
                            }
                        }

                        // CUSTOMERID takes the INITIAL of the party account. It stays null when
                        // the account has none, and that null holds back the party notification
                        // below for invoice and debit-note types.
                        var CUSTOMERID = string.Empty;
                        using (IDbConnection conn = new SqlConnection(connectingUser.userConnectionString))
                        {
                            string query = "select INITIAL from RMD_aclist where acid =@ACID";
                             CUSTOMERID = conn.ExecuteScalar<string>(query, new { ACID = TrnMain.PARAC });

                        }

                        // After a purchase invoice, a spreadsheet report goes to the email stored
                        // on the account with ACID 'PA3', if that email is set. The message is "PI
                        // -", the COMPANYID, a hyphen and the server date as yyyyddMM. For
                        // example, the 7th of March gives yyyy0703. A failure here returns
                        // BadRequest although the voucher is saved.
                        if (TrnMain.VoucherType == VoucherTypeEnum.PURCHASEINVOICE)
                        {
                            using (IDbConnection conn = new SqlConnection(connectingUser.userConnectionString))
                            {
                                try
                                {
                                    //send pi report to manager
                                    var toEmailId = conn.ExecuteScalar<string>("select EMAIL from RMD_ACLIST where ACID='PA3'");
                                    if (!string.IsNullOrEmpty(toEmailId))
                                    {
                                        var PrimaryMessage = "PI -" + TrnMain.COMPANYID + "-" + GlobalClass.GetServerDate().ToString("yyyyddMM");
                                        var PrimarySubject = "Notice regarding phisical stock received with PI no : ";
                                        var SecondarySubject = "Purchase Invoice of voucher no: ";

                                        ExportToExcel(TrnMain, TrnMain.ProdList.ToList(), PrimaryMessage, toEmailId, TrnMain.VCHRNO, connectingUser, PrimarySubject, SecondarySubject);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    return BadRequest(Newtonsoft.Json.JsonConvert.SerializeObject(ex));
                                }
                            }
                        }

                        // Requisition orders address their notification to the branch in BILLTOADD
                        // instead of the party's INITIAL.
                        if (TrnMain.VoucherType == VoucherTypeEnum.REQUISITIONORDER)
                        {
                            CUSTOMERID = TrnMain.BILLTOADD;
                        }
                        // A notification row goes into the master database for EXE, debit notes
                        // and sales invoices whose party has an INITIAL, and for every requisition
                        // order.
                        if (((TrnMain.VoucherType == VoucherTypeEnum.EXE || TrnMain.VoucherType == VoucherTypeEnum.DEBITNOTE || TrnMain.VoucherType == VoucherTypeEnum.SALESINVOICE) && !string.IsNullOrEmpty(CUSTOMERID)) || TrnMain.VoucherType == VoucherTypeEnum.REQUISITIONORDER)
                        {
                            var savedVchrno = TrnMain.VCHRNO;
                            var currentCustomer = TrnMain.PARAC;
                            var fromCompany = connectingUser.userProfile.CompanyInfo.INITIAL;
                            var customerAcid = string.Empty;
                            var companyName = string.Empty;
                            var fromCompanyAcid = string.Empty;
                            var divisionInitial = connectingUser.userProfile.CompanyInfo.INITIAL;
                            using (IDbConnection conn = new SqlConnection(connectingUser.userConnectionString))
                            {
                                // customerAcid confirms the party account exists. companyName
                                // comes from the division matching the sender's initial, falling
                                // back to the profile's company NAME. For requisitions, BILLTO
                                // serves as both the sender and the division initial.
                                string query = "SELECT ACID FROM RMD_ACLIST WHERE ACID =@currentCustomer ";
                                dynamic currentCustomerRow = conn.QueryFirstOrDefault(query, new { currentCustomer = currentCustomer });
                                if (currentCustomerRow != null && !string.IsNullOrEmpty(currentCustomerRow.ACID))
                                {
                                    customerAcid = currentCustomerRow.ACID;
                                }
                                if (TrnMain.VoucherType == VoucherTypeEnum.REQUISITIONORDER)
                                {
                                    divisionInitial = TrnMain.BILLTO;
                                    fromCompany = TrnMain.BILLTO;
                                }
                                string divisionQuery = "select comname from division where initial=@INITIAL";
                                companyName = conn.ExecuteScalar<string>(divisionQuery, new { INITIAL = divisionInitial });
                                if (string.IsNullOrEmpty(companyName))
                                {
                                    companyName = connectingUser.userProfile.CompanyInfo.NAME;
                                }
                                string acidQuery = "select ACID from rmd_aclist where initial=@INITIAL ";
                                fromCompanyAcid = conn.ExecuteScalar<string>(acidQuery, new { INITIAL = connectingUser.userProfile.CompanyInfo.INITIAL });
                            }
                            // If a non-requisition voucher has no party, or the party account is
                            // missing, the success payload is returned at once. Every later
                            // post-save step is skipped.
                            if (TrnMain.VoucherType != VoucherTypeEnum.REQUISITIONORDER)
                            {
                                if (string.IsNullOrEmpty(currentCustomer) || string.IsNullOrEmpty(customerAcid))
                                {
                                    var earlyResponse = Newtonsoft.Json.JsonConvert.SerializeObject(ret, _serializerSettings);
                                    return Ok(earlyResponse);
                                }
                            }
                            var notifyMessage = string.Empty;
                            var notifyType = string.Empty;
                            var notifyRemarks = string.Empty;
                            // Message, type and remarks depend on the voucher type. EXE and
                            // DEBITNOTE both take the last branch and share the "DEBIT NOTE"
                            // wording.
                            if (TrnMain.VoucherType == VoucherTypeEnum.SALESINVOICE)
                            {
                                notifyMessage = "New Purchase from " + companyName + " : Voucher No : " + TrnMain.VCHRNO;
                                notifyType = "SALES";
                                notifyRemarks = "New purchase from your company";
                            }
                            else if (TrnMain.VoucherType == VoucherTypeEnum.REQUISITIONORDER)
                            {
                                notifyMessage = "New requisition from " + companyName + " is received with Voucher No : " + TrnMain.VCHRNO;
                                notifyType = "Requistion";
                                notifyRemarks = "New requisition from your company";
                            }
                            else
                            {
                                notifyMessage = "New Sales Return from " + companyName + " : Voucher No : " + TrnMain.VCHRNO;
                                notifyType = "DEBIT NOTE";
                                notifyRemarks = "New purchase Return from your company";
                            }
                            var partyNotification = new
                            {
                                FROMCOMPANY = fromCompany,
                                TOCOMPANY = CUSTOMERID,
                                TIMESTAMP = DateTime.Now,
                                MESSAGE = notifyMessage,
                                TYPE = notifyType,
                                REFNO = savedVchrno,
                                REMARKS = notifyRemarks,
                                ISSEEN = 0,
                                ISDOWNLOADED = 0,
                                USERID = connectingUser.user,
                                ISUPLOADED = 1,
                                BILLAMOUNT = TrnMain.NETAMNT,
                                FROMCOMPANYACID = fromCompanyAcid
                            };
                            // Both catch blocks are empty, so a failed insert or push never
                            // changes the response. The hub message is sent only when the insert
                            // reports at least one affected row.
                            try
                            {
                                using (var conn = new SqlConnection(connectingUser.MasterDBConnectionString))
                                {
                                    try
                                    {
                                        var query = "INSERT INTO [dbo].[POS_NOTIFICATION] ([FROMCOMPANY],[TOCOMPANY],[TIMESTAMP],[MESSAGE],[TYPE],[REFNO],[REMARKS],[ISSEEN],[ISDOWNLOADED],[USERID],[ISUPLOADED],FROMCOMPANYACID) VALUES(@FROMCOMPANY, @TOCOMPANY, @TIMESTAMP, @MESSAGE, @TYPE, @REFNO, @REMARKS, @ISSEEN, @ISDOWNLOADED, @USERID, @ISUPLOADED,@FROMCOMPANYACID)";
                                        int inserted = await conn.ExecuteAsync(query, partyNotification);
                                        if (inserted > 0)
                                        {
                                            await _notificationHub.SendMessage(new NotificationDto { MESSAGE = partyNotification.MESSAGE });
                                        }
                                    }
                                    catch (Exception)
                                    {
                                    }
                                }
                            }
                            catch (Exception)
                            {
                            }
                        }

                        // A sales invoice whose tag is set and is not "shipto" in any case is
                        // recorded as a mobile tax invoice when its CREATION_TYPE starts with
                        // "MOBILE" before the first underscore. For example, "MOBILE_ORDER" splits
                        // to "MOBILE" and "ORDER" and is recorded. A null CREATION_TYPE throws
                        // into the outer catch.
                        if (TrnMain.VoucherType == VoucherTypeEnum.SALESINVOICE && TrnMain.tag != null && TrnMain.tag.ToUpper() != "SHIPTO")
                        {
                            string[] creationType = TrnMain.AdditionalObj.CREATION_TYPE.Split('_');
                            var taxInvoiceMobile = new TaxInvoiceMobile();
                            taxInvoiceMobile.VCHRNO = TrnMain.VCHRNO;
                            taxInvoiceMobile.CUSTOMERID = TrnMain.PARAC;
                            taxInvoiceMobile.COMPANYID = connectingUser.userProfile.CompanyInfo.COMPANYID;
                            taxInvoiceMobile.REFBILL = TrnMain.REFORDBILL;
                            taxInvoiceMobile.CREATION_TYPE = TrnMain.AdditionalObj.CREATION_TYPE;
                            taxInvoiceMobile.TRNDATE = TrnMain.TRNDATE;
                            taxInvoiceMobile.STAMP = GlobalClass.GetServerDateTime();
                            taxInvoiceMobile.USER = connectingUser.userProfile.username;
                            if (creationType[0] == "MOBILE")
                            {
                                string query = @"INSERT INTO RMD_TAXINVOICE_MOBILE ([VCHRNO],[REFBILL],[TRNDATE],[STAMP],[COMPANYID],[CUSTOMERID],[USER],[CREATION_TYPE])
                                          VALUES(@VCHRNO,@REFBILL,@TRNDATE,@STAMP,@COMPANYID,@CUSTOMERID,@USER,@CREATION_TYPE) ";
                                using (var conn = new SqlConnection(connectingUser.MasterDBConnectionString))
                                {
                                    try
                                    {
                                        await conn.ExecuteAsync(query, taxInvoiceMobile);
                                    }
                                    catch (Exception ex)
                                    {
                                        // A failed insert returns the exception's message as a
                                        // plain string, although the voucher itself is already
                                        // saved.
                                        return BadRequest(ex.Message);
                                    }
                                }
                            }
                        }

                        // After cancelling a purchase or sales return, the referenced TRNMAIN
                        // voucher is given status 1. That covers only vouchers that live in
                        // TRNMAIN.
                        if (TrnMain.VoucherType == VoucherTypeEnum.PURCHASERETURNCANCEL || TrnMain.VoucherType == VoucherTypeEnum.SALESRETURNCANCEL)
                        {
                            using (IDbConnection conn = new SqlConnection(connectingUser.userConnectionString))
                            {
                                try
                                {
                                    string query = "Update trnmain set status =1 where VCHRNO =@REFBILL";
                                    conn.QueryFirstOrDefault(query, new { REFBILL = TrnMain.REFBILL });
                                }
                                catch (Exception ex)
                                {
                                    return BadRequest(Newtonsoft.Json.JsonConvert.SerializeObject(ex));
                                }
                            }
                        }

                        // A saved purchase order is emailed as a spreadsheet to the party's email,
                        // when one is set. The message date is the DeliveryDate if one was given,
                        // otherwise the server date, both written as yyyyddMM.
                        if (TrnMain.VoucherType == VoucherTypeEnum.PURCHASEORDER)
                        {
                            using (IDbConnection conn = new SqlConnection(connectingUser.userConnectionString))
                            {
                                try
                                {
                                    var toEmailId = conn.ExecuteScalar<string>("select EMAIL from RMD_ACLIST where ACID=@ACID", new { ACID = TrnMain.PARAC });
                                    if (!string.IsNullOrEmpty(toEmailId))
                                    {
                                        string PrimaryMessage = "PO -" + TrnMain.COMPANYID + "-" + (TrnMain.DeliveryDate == null ? GlobalClass.GetServerDate().ToString("yyyyddMM") : TrnMain.DeliveryDate.Value.ToString("yyyyddMM"));
                                        string PrimarySubject = "You have received Purchase Order";
                                        string SecondarySubject = "Purchase order of voucher no: ";
                                        ExportToExcel(TrnMain, TrnMain.ProdList.ToList(), PrimaryMessage, toEmailId, TrnMain.VCHRNO, connectingUser, PrimarySubject, SecondarySubject);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    return BadRequest(Newtonsoft.Json.JsonConvert.SerializeObject(ex));
                                }
                            }
                        }

                        // When a sales invoice refers to an existing RMD_ORDERMAIN order, that
                        // order is set to STATUS 1. ExecuteScalar simply runs the update here, and
                        // res7 receives nothing useful.
                        if (TrnMain.VoucherType == VoucherTypeEnum.SALESINVOICE)
                        {
                            using (SqlConnection conn = new SqlConnection(connectingUser.userConnectionString))
                            {
                                if (!string.IsNullOrEmpty(TrnMain.REFORDBILL))
                                {
                                    var query1 = @"SELECT VCHRNO FROM RMD_ORDERMAIN WHERE VCHRNO =@REFORDBILL";
                                    if (!string.IsNullOrEmpty(conn.ExecuteScalar<string>(query1, new { REFORDBILL = TrnMain.REFORDBILL })))
                                    {
                                        var query2 = "UPDATE RMD_ORDERMAIN SET STATUS=1 WHERE VCHRNO =@REFORDBILL";
                                        string res7 = conn.ExecuteScalar<string>(query2, new { REFORDBILL = TrnMain.REFORDBILL });
                                    }
                                }
                            }
                        }
                        // Counter cash invoices add the BILLTO name to CUSTOMERPROFILE when no
                        // profile with that exact name exists. The new CUSTID comes from
                        // GetNewCustomerId, fed with INITIAL, PHISCALID and COMPANYID read from
                        // the COMPANY table. A null value from any of those lookups makes ToString
                        // throw.
                        if (TrnMain.VoucherType == VoucherTypeEnum.SALESINVOICE && connectingUser.systemsettings.ALLOWCOUNTERSALES == 1 && TrnMain.TRNMODE != null && TrnMain.TRNMODE.ToUpper() == "CASH")
                        {

                            using (var conn = new SqlConnection(connectingUser.userConnectionString))
                            {
                                var query = "Select CUSTNAME from CUSTOMERPROFILE where CUSTNAME = @CUSTNAME";
                                object value = conn.ExecuteScalar(query, new { CUSTNAME = TrnMain.BILLTO });
                                if (string.IsNullOrEmpty((string)value))
                                {
                                    var cust = new CustomerDataAccess();
                                    string query1 = "SELECT INITIAL FROM COMPANY";
                                    var initial = conn.ExecuteScalar<string>(query1);
                                    string query2 = "SELECT PHISCALID FROM COMPANY";
                                    var phisicalid = conn.ExecuteScalar<string>(query2);
                                    string query3 = "SELECT COMPANYID FROM COMPANY";
                                    var COMPANYID = conn.ExecuteScalar<string>(query3);
                                    FunctionResponse iresult = cust.GetNewCustomerId(initial.ToString(), phisicalid.ToString(), COMPANYID.ToString(), connectingUser);
                                    var queryi = @"INSERT INTO CUSTOMERPROFILE (CUSTID, CUSTNAME, ADDRESS, PANNO, STAMP, CUSTACCOUNT, MOBILENO, COMPANYID)
                                                                VALUES (@CUSTID, @CUSTNAME, @ADDRESS, @PANNO, convert(float, getdate()),'',@MOBILENO, @COMPANYID)";
                                    int value1 = conn.Execute(queryi, new { CUSTID = iresult.RefNo, CUSTNAME = TrnMain.BILLTO, ADDRESS = TrnMain.BILLTOADD, PANNO = TrnMain.BILLTOTEL, MOBILENO = TrnMain.BILLTOMOB, COMPANYID = connectingUser.userProfile.CompanyInfo.COMPANYID });
                                }
                            }


                        }

                        //Force online branch to Post ON sales invoice and credit note

                        if (TrnMain.VoucherType == VoucherTypeEnum.EXE || (TrnMain.VoucherType == VoucherTypeEnum.SALESINVOICE && TrnMain.INVOICETYPE != "selfBilling") || (TrnMain.VoucherType == VoucherTypeEnum.DEBITNOTE && TrnDataAccess.DoSaveProd))
                        {
                            // Partner branches are notified unless the company is a retailer, the
                            // Wellero brewery setting is on, or the invoice is self-billed.
                            if (connectingUser.userProfile.CompanyInfo.ORG_TYPE != "retailer" && connectingUser.systemsettings.IsWelleroBreweryDMS != 1 && TrnMain.isSelfBill == false )
                            {
                                // The partner is addressed by the CUSTOMERID stored on the party
                                // account. Unlike the party notification above, this row goes to
                                // the company database and carries BILLAMOUNT, and an insert
                                // failure is not swallowed.
                                string arrPosMsg = string.Empty;
                                using (IDbConnection conn = new SqlConnection(connectingUser.userConnectionString))
                                {
                                    string Query = "SELECT CUSTOMERID FROM RMD_ACLIST WHERE ACID =@ACID";
                                    arrPosMsg = conn.ExecuteScalar<string>(Query, new { ACID = TrnMain.PARAC });
                                }

                                var MESSAGE = "";
                                var TYPE = "";
                                var REMARKS = "";
                                // EXE and sales invoices announce a new tax invoice, while debit
                                // notes announce a sales return; the two conditions never overlap.
                                if (TrnMain.VoucherType == VoucherTypeEnum.EXE || TrnMain.VoucherType == VoucherTypeEnum.SALESINVOICE)
                                {
                                    MESSAGE = "New Tax Invoice For your company: Voucher Info : " + TrnMain.VCHRNO;
                                    TYPE = "SALES";
                                    REMARKS = "New Tax Invoice from your company";
                                };
                                if (TrnMain.VoucherType == VoucherTypeEnum.DEBITNOTE)
                                {
                                    MESSAGE = "Sales Return For your company: Voucher Info : " + TrnMain.VCHRNO;
                                    TYPE = "DebitNote";
                                    REMARKS = "Sales Return from your company";
                                }


                                // TOCOMPANY may be null when the party account has no CUSTOMERID;
                                // the row is inserted anyway.
                                PosNotification notificationObject = new PosNotification();
                                notificationObject.FROMCOMPANY = connectingUser.userProfile.CompanyInfo.COMPANYID;
                                notificationObject.TOCOMPANY = arrPosMsg;
                                notificationObject.TIMESTAMP = GlobalClass.GetServerDateTime();
                                notificationObject.MESSAGE = MESSAGE;
                                notificationObject.TYPE = TYPE;
                                notificationObject.REFNO = TrnMain.VCHRNO;
                                notificationObject.REMARKS = REMARKS;
                                notificationObject.ISSEEN = 0;
                                notificationObject.ISDOWNLOADED = 0;
                                notificationObject.USERID = connectingUser.user;
                                notificationObject.ISUPLOADED = 1;
                                notificationObject.BILLAMOUNT = TrnMain.NETAMNT;

                                using (var conn1 = new SqlConnection(connectingUser.userConnectionString))
                                {
                                    var query = @"INSERT INTO [dbo].[POS_NOTIFICATION] ([FROMCOMPANY],[TOCOMPANY],[TIMESTAMP],[MESSAGE],[TYPE],[REFNO],[REMARKS],[ISSEEN],[ISDOWNLOADED],[USERID],[ISUPLOADED],[BILLAMOUNT]) VALUES(@FROMCOMPANY, @TOCOMPANY, @TIMESTAMP, @MESSAGE, @TYPE, @REFNO, @REMARKS, @ISSEEN, @ISDOWNLOADED, @USERID, @ISUPLOADED,@BILLAMOUNT)";
                                    await conn1.ExecuteAsync(query, notificationObject);
                                }


                            }

                        }


                        // With IsCalnevioDMS on, a saved proforma reverse notifies the branch that
                        // issued the original proforma, found through INVMAIN.COMPANYID of
                        // REFBILL. ISREJECTED is read as a string. A missing notification or "0"
                        // produces the automatic-reconcile wording, and any other value produces
                        // the rejected-reconcile wording.
                        if (connectingUser.systemsettings.IsCalnevioDMS == 1 && TrnMain.VoucherType == VoucherTypeEnum.PROFORMAREVERSE)
                        {
                            var frombranch = "";
                            var sendTag = "";
                            using (IDbConnection conn = new SqlConnection(connectingUser.userConnectionString))
                            {
                                var query = "SELECT COMPANYID FROM INVMAIN WHERE VCHRNO =@REFNO";
                                frombranch = conn.ExecuteScalar<string>(query, new { REFNO = TrnMain.REFBILL });
                                var query12 = "SELECT ISNULL(ISREJECTED,0) FROM POS_NOTIFICATION WHERE REFNO =@REFNO";
                                sendTag = conn.ExecuteScalar<string>(query12, new { REFNO = TrnMain.REFBILL });

                            }
                            PosNotification notificationObject = new PosNotification();
                            var notifyMessage = "";

                            var tag = "";

                            notifyMessage = string.IsNullOrEmpty(sendTag) || sendTag == "0"
                                 ? $"Your proforma invoice (Reference No: {TrnMain.REFBILL}) has been automatically reconciled with Voucher No: {TrnMain.VCHRNO}."
                                 : $"Your rejected proforma invoice (Reference No: {TrnMain.REFBILL}) has been successfully reconciled with Voucher No: {TrnMain.VCHRNO}.";

                            tag = "ProformaCancel";

                            notificationObject.FROMCOMPANY = connectingUser.userProfile.CompanyInfo.COMPANYID;
                            notificationObject.TOCOMPANY = frombranch;
                            notificationObject.TIMESTAMP = GlobalClass.GetServerDateTime();
                            notificationObject.MESSAGE = notifyMessage;
                            notificationObject.TYPE = tag;
                            notificationObject.REFNO = TrnMain.VCHRNO;
                            notificationObject.REMARKS = notifyMessage;
                            notificationObject.ISSEEN = 0;
                            notificationObject.ISDOWNLOADED = 0;
                            notificationObject.USERID = connectingUser.user;
                            notificationObject.ISUPLOADED = 1;
                            notificationObject.BILLAMOUNT = TrnMain.NETAMNT;


                            using (var conn1 = new SqlConnection(connectingUser.userConnectionString))
                            {
                                var query = @"INSERT INTO [dbo].[POS_NOTIFICATION] ([FROMCOMPANY],[TOCOMPANY],[TIMESTAMP],[MESSAGE],[TYPE],[REFNO],[REMARKS],[ISSEEN],[ISDOWNLOADED],[USERID],[ISUPLOADED],[BILLAMOUNT]) VALUES(@FROMCOMPANY, @TOCOMPANY, @TIMESTAMP, @MESSAGE, @TYPE, @REFNO, @REMARKS, @ISSEEN, @ISDOWNLOADED, @USERID, @ISUPLOADED,@BILLAMOUNT)";
                                await conn1.ExecuteAsync(query, notificationObject);
                            }

                        }

                        //Notify SubDistributor

                        if (connectingUser.systemsettings.IsCalnevioDMS == 1 && TrnMain.VoucherType == VoucherTypeEnum.PROFORMAINVOICE)
                        {
                            // With IsCalnevioDMS on, a proforma invoice is emailed as a
                            // spreadsheet to the parent of the party's active sales-hierarchy
                            // entry. This happens only when the logged-in company id differs from
                            // the COMPANYID the client sent. The message uses the "PP -" prefix
                            // and a yyyyddMM server date.
                            using (IDbConnection conn = new SqlConnection(connectingUser.userConnectionString))
                            {
                                try
                                {
                                    var MAINDBCONNECTIONSTRING = connectingUser.userProfile.CompanyInfo.COMPANYID;
                                    if (MAINDBCONNECTIONSTRING != comp)
                                    {
                                        var toEmailId = conn.ExecuteScalar<string>("select (select email from SALESHIERARCHY_MASTER  where code=ss.PARENT)email from rmd_aclist r left join SALESHIERARCHY_ACLIST s on r.acid=s.ACID left join SALESHIERARCHY_MASTER ss on ss.ID=s.SOCODE where r.acid=@ACID AND ss.STATUS=1", new { ACID = TrnMain.PARAC });
                                        if (!string.IsNullOrEmpty(toEmailId))
                                        {
                                            var PrimaryMessage = "PP -" + TrnMain.COMPANYID + "-" + GlobalClass.GetServerDate().ToString("yyyyddMM");
                                            var PrimarySubject = "Notice regarding Secondary WSS : ";
                                            var SecondarySubject = "Proforma Invoice of voucher no: ";
                                            ExcelExport(TrnMain, TrnMain.ProdList.ToList(), PrimaryMessage, toEmailId, TrnMain.VCHRNO, connectingUser, PrimarySubject, SecondarySubject);
                                        }


                                    }
                                }
                                catch (Exception ex)
                                {
                                    return BadRequest(Newtonsoft.Json.JsonConvert.SerializeObject(ex));
                                }
                            }
                        }

                        // With IsWelleroBreweryDMS on, the saved voucher is pushed to a linked
                        // server. The request type is "N" for NEW and "E" otherwise. Types outside
                        // the switch send an empty stage name.
                        if (connectingUser.systemsettings.IsWelleroBreweryDMS == 1)
                        {
                            var NextStageLink = "";
                            switch (TrnMain.VoucherType)
                            {
                                case VoucherTypeEnum.SALESINVOICE:
                                case VoucherTypeEnum.SALESRETURN:
                                    NextStageLink = "SalesDisToC";
                                    break;

                                case VoucherTypeEnum.PURCHASEINVOICE:
                                case VoucherTypeEnum.DEBITNOTE:
                                    NextStageLink = "PurmainDToC";
                                    break;

                                case VoucherTypeEnum.OPENING:
                                    NextStageLink = "OpmainDToC";
                                    break;
                            }

                            var RequestType = "";
                            if (TrnMain.Mode == "NEW")
                            {
                                RequestType = "N";
                            }
                            else
                            {
                                RequestType = "E";
                            }
                            // Purchase invoices and openings first sync each row's item code and
                            // batch with the company id under BATCHPRICEMASTERDToC. Then the
                            // voucher number alone is sent as a one-element JSON array. Both calls
                            // block until finished, and their exceptions reach the outer catch.
                            if (TrnMain.VoucherType == VoucherTypeEnum.PURCHASEINVOICE || TrnMain.VoucherType == VoucherTypeEnum.OPENING)
                            {


                                var data1 = TrnMain.ProdList.Select(prod => new { MCODE = prod.MCODE, BATCH = prod.BATCH, COMPANYID = connectingUser.userProfile.CompanyInfo.COMPANYID }).ToArray();
                                var json1 = Newtonsoft.Json.JsonConvert.SerializeObject(data1);
                                TrnDataAccess.syncDataToLinkedServer(connectingUser, RequestType, "BATCHPRICEMASTERDToC", json1).GetAwaiter().GetResult();
                            }
                            var data = new[] {
                                            new {VCHRNO=TrnMain.VCHRNO}
                                        };
                            var json = Newtonsoft.Json.JsonConvert.SerializeObject(data);
                            TrnDataAccess.syncDataToLinkedServer(connectingUser, RequestType, NextStageLink, json).GetAwaiter().GetResult();
                        }
                        // The success body carries the reloaded printable voucher, SaveData's
                        // result2 and the saved voucher number, serialized with
                        // _serializerSettings.
                        var ResponseVchrno = Newtonsoft.Json.JsonConvert.SerializeObject(ret, _serializerSettings);
                        return Ok(ResponseVchrno);
                    }
                    else
                    {
                        // SaveData reported a failure, so its result is returned as the error and
                        // none of the post-save steps have run.
                        return BadRequest(Newtonsoft.Json.JsonConvert.SerializeObject(res.result));
                    }
                }
                else
                {
                    // The transaction validator's own result becomes the error when validation did
                    // not return "ok".
                    return BadRequest(Newtonsoft.Json.JsonConvert.SerializeObject(res.result));
                }
            }
            catch (Exception ex)
            {
                // The whole exception object is serialized into the response, for both pre-save
                // failures and ones thrown after the voucher was stored.
                return BadRequest(Newtonsoft.Json.JsonConvert.SerializeObject(ex));
            }
        }
    }
}
