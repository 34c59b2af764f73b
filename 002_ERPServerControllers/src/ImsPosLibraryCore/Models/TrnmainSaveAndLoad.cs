/*
 * Saves, numbers and reads vouchers in the company database. SaveData does its work in one
 * transaction. Defaults fills division, fiscal year and prefix. An EDIT deletes every row of the
 * number from TRNMAIN, the line tables and the extra header tables that Headers picks by voucher
 * type; a NEW takes the next number from NextNumber. Then the header is inserted, and item, stock
 * and ledger lines follow as DoSaveProd, DoSaveProdSummary and DoSaveTran allow. The other methods
 * are separate statements on their own connections: reprint counting, status and approval updates,
 * stock settlements, member points and cancellation.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Threading.Tasks;
using Dapper;
using ImsPosLibraryCore.BusinessModels;
using Newtonsoft.Json.Linq;

namespace ImsPosLibraryCore.Models
{
    /// <summary>
    /// Saves and reads vouchers: the header in TRNMAIN, the item lines in TRNPROD (DoSaveProd) and
    /// the ledger lines in TRNTRAN (DoSaveTran), numbered prefix + n + "-" + division + "-" +
    /// fiscal year; the header also where its type is read from (Headers), each line's stock move
    /// in STOCKSUMMARY (DoSaveProdSummary); stock settlements in STOCKSETTLEMENT.
    /// </summary>
    public class TrnmainSaveAndLoad
    {
        /// <summary>
        /// Column lists for Insert; each name is also the parameter read from the model or line
        /// object, so that object must carry a value of the same name.
        /// </summary>
        private const string MainColumns = "VCHRNO, DIVISION, PhiscalID, VOUCHERPREFIX, CHALANNO, TRNDATE, TRN_DATE, BSDATE, TRNMODE, TRNAC, PARAC, BILLTO, BILLTOADD, BILLTOTEL, BILLTOMOB, REFBILL, REFORDBILL, REMARKS, TOTAMNT, DCAMNT, VATAMNT, TAXABLE, NONTAXABLE, NETAMNT, CREDITDAYS, COMPANYID, TRNUSER, EDATE, EDITTIME, EditUser, INVOICETYPE, MWAREHOUSE, BATCHNO, JOBNO, guid, STATUS, VoucherStatus, VoucherType, SALESMANID, POSTED";
        private const string ProdColumns = "VCHRNO, DIVISION, PhiscalID, MCODE, ITEMDESC, UNIT, ALTUNIT, WAREHOUSE, Quantity, RealQty, AltQty, REALQTY_IN, ALTQTY_IN, FREEQTY, RATE, ALTRATE, PRATE, MRP, AMOUNT, INDDISCOUNTRATE, INDDISCOUNT, VAT, NETAMOUNT, BATCH, BATCHID, REMARKS, BC, EXPDATE, PrimaryDiscount";
        private const string TranColumns = "VCHRNO, DIVISION, PhiscalID, A_ACID, DRAMNT, CRAMNT, B_ACID, NARATION";

        /// <summary>
        /// The voucher that the instance methods read and fill (VCHRNO, DIVISION, PhiscalID,
        /// VoucherPrefix); the parameterless constructor leaves it null.
        /// </summary>
        private readonly TrnMainBaseModel _model;

        public TrnmainSaveAndLoad()
        {
        }

        public TrnmainSaveAndLoad(TrnMainBaseModel model)
        {
            _model = model;
        }

        /// <summary>
        /// When set, getVoucherNo and SaveData use this instead of the user's connection string;
        /// getSavedVoucher and GetReprintCaption use only this.
        /// </summary>
        public string ConnString { get; set; }
        public ConnectingUser conUser { get; set; }
        /// <summary>
        /// Flags read by SaveData. DoSaveProd writes item lines to TRNPROD, and to INVPROD for
        /// invoice types. DoSaveProdSummary adds a STOCKSUMMARY row for each line, inside the
        /// DoSaveProd loop. DoSaveTran writes TrntranList to TRNTRAN. DoSaveRmdJournal makes
        /// Headers add RMD_TRNMAIN.
        /// </summary>
        public bool DoSaveProd { get; set; }
        public bool DoSaveTran { get; set; }
        public bool DoSaveProdSummary { get; set; }
        public bool DoSaveReceipe { get; set; }
        public bool DoSaveRmdJournal { get; set; }
        public bool DoUpdateVoucherStatus { get; set; }

        /// <summary>An INSERT of the columns, each from the value of its name (COLUMN=Value where they differ).</summary>
        private static string Insert(string table, string columns)
        {
            // Each entry is split on '=': the first part is the column and the last is the
            // parameter. So "SUPPLIER=BILLTO" writes @BILLTO into [SUPPLIER], and a plain "VCHRNO"
            // uses VCHRNO for both.
            var names = columns.Split(',').Select(c => c.Trim().Split('=')).ToList();
            return $"INSERT INTO {table} ({string.Join(", ", names.Select(n => "[" + n[0] + "]"))}) VALUES ({string.Join(", ", names.Select(n => "@" + n[^1]))})";
        }

        /// <summary>
        /// The tables besides TRNMAIN that keep the header of a voucher of this type, where the
        /// checks and lists read it, with the columns written there.
        /// </summary>
        private List<(string Table, string Columns)> Headers()
        {
            var t = _model.VoucherType;
            var headers = new List<(string, string)>();
            // A DN gets both INVMAIN and PURMAIN. A type that no rule matches, without
            // DoSaveRmdJournal, keeps its header in TRNMAIN alone.
            if (t is VoucherTypeEnum.PROFORMAINVOICE or VoucherTypeEnum.PROFORMAREVERSE or VoucherTypeEnum.DN or VoucherTypeEnum.DNCANCEL or VoucherTypeEnum.ESEWAREQUEST)
                headers.Add(("INVMAIN", MainColumns));
            if (t is VoucherTypeEnum.PURCHASEINVOICE or VoucherTypeEnum.DN)
                headers.Add(("PURMAIN", "VCHRNO, TRNDATE, REFBILL, PARAC, NETAMNT"));
            if (t == VoucherTypeEnum.GRN)
                headers.Add(("GRNMAIN", "VCHRNO, TRNDATE, REFBILL, PARAC, REMARKS, SUPPLIER=BILLTO, WAREHOUSE=MWAREHOUSE"));
            if (t is VoucherTypeEnum.PURCHASEORDER or VoucherTypeEnum.OP)
                headers.Add(("RMD_ORDERMAIN", "VCHRNO, DIVISION, TRNDATE, TRNAC, BILLTO, NETAMNT, REFBILL, BATCHNO"));
            // RMD_TRNMAIN stores the voucher prefix in its VoucherType column.
            if (DoSaveRmdJournal || t == VoucherTypeEnum.JOURNALVOUCHER)
                headers.Add(("RMD_TRNMAIN", "VCHRNO, DIVISION, PhiscalID, TRNDATE, BILLTO, NETAMNT, REFBILL, VoucherType=VoucherPrefix"));
            return headers;
        }

        /// <summary>TRNMAIN and the tables that the voucher's header is also written to.</summary>
        private static string[] Tables(List<(string Table, string Columns)> headers) => headers.Select(h => h.Table).Prepend("TRNMAIN").ToArray();

        private void Defaults(ConnectingUser user)
        {
            var company = user?.userProfile?.CompanyInfo;
            // Each value is filled only when it is null, so a value set by the caller stays; the
            // division falls back from the user's division to the company INITIAL.
            _model.DIVISION ??= user?.userProfile?.userDivision ?? company?.INITIAL;
            _model.PhiscalID ??= company?.PhiscalID;
            _model.VoucherPrefix ??= _model.VoucherAbbName;
        }

        /// <summary>
        /// One past the highest number of the prefix's vouchers of the division and fiscal year in any of the tables.
        /// </summary>
        private static string NextNumber(SqlConnection con, IEnumerable<string> tables, string prefix, string division, string phiscalId, SqlTransaction tran = null)
        {
            // Numbers are found by LIKE prefix%tail across every table joined by UNION ALL, and
            // the middle part is cut out. For example, prefix "SI", division "D1" and year "F2"
            // give tail "-D1-F2"; then "SI12-D1-F2" yields "12" and the answer is "SI13-D1-F2".
            string tail = "-" + division + "-" + phiscalId;
            var numbers = con.Query<string>(string.Join(" UNION ALL ", tables.Select(t => $"SELECT VCHRNO FROM {t} WHERE VCHRNO LIKE @like")), new { like = prefix + "%" + tail }, tran)
                .Select(v => v.Substring(prefix.Length, v.Length - prefix.Length - tail.Length))
                .Select(n => int.TryParse(n, out int i) ? i : 0);
            // A middle part that is not an integer counts as 0, and with no match at all the
            // result is prefix + "1" + tail.
            return prefix + (numbers.DefaultIfEmpty(0).Max() + 1) + tail;
        }

        public FunctionResponse getVoucherNo(ConnectingUser user)
        {
            try
            {
                Defaults(user);
                if (string.IsNullOrEmpty(_model.VoucherPrefix))
                    return new FunctionResponse { status = "error", result = "Voucher prefix is missing" };
                using (var con = new SqlConnection(ConnString ?? user.userConnectionString))
                {
                    // Stock settlements are numbered only against STOCKSETTLEMENT; every other
                    // type is numbered against TRNMAIN and its header tables. The number is also
                    // stored in _model.VCHRNO, but a NEW save in SaveData takes the next number
                    // again.
                    var tables = _model.VoucherType == VoucherTypeEnum.StockSettlement ? new[] { "STOCKSETTLEMENT" } : Tables(Headers());
                    _model.VCHRNO = NextNumber(con, tables, _model.VoucherPrefix, _model.DIVISION, _model.PhiscalID);
                    return new FunctionResponse { status = "ok", result = _model.VCHRNO };
                }
            }
            catch (Exception ex)
            {
                return new FunctionResponse { status = "error", result = ex.Message };
            }
        }

        /// <summary>
        /// Saves the voucher: NEW takes the next number, EDIT replaces the rows of its number.
        /// result holds VCHRNO, DIVISION and PhiscalID.
        /// </summary>
        public FunctionResponse SaveData(ConnectingUser user)
        {
            try
            {
                Defaults(user);
                using (var con = new SqlConnection(ConnString ?? user.userConnectionString))
                {
                    // Everything below runs in one transaction. An early return or an exception
                    // leaves it uncommitted, and disposing it rolls back every delete and insert
                    // already made.
                    con.Open();
                    using (var tran = con.BeginTransaction())
                    {
                        var headers = Headers();
                        // Types whose header goes to INVMAIN also copy each item line to INVPROD,
                        // and clear INVPROD on EDIT.
                        bool invoice = headers.Any(h => h.Table == "INVMAIN");
                        // Mode is compared exactly, so any value other than "EDIT" numbers a new
                        // voucher.
                        if (_model.Mode == "EDIT")
                        {
                            // The check and the deletes go by VCHRNO alone. The voucher is then
                            // inserted again under the same number, so its rows in every table it
                            // writes are replaced.
                            if (con.ExecuteScalar<int>("SELECT COUNT(*) FROM TRNMAIN WHERE VCHRNO = @VCHRNO", new { _model.VCHRNO }, tran) == 0)
                                return new FunctionResponse { status = "error", result = "Voucher " + _model.VCHRNO + " not found" };
                            con.Execute("DELETE FROM TRNMAIN WHERE VCHRNO = @VCHRNO; DELETE FROM TRNPROD WHERE VCHRNO = @VCHRNO; DELETE FROM TRNTRAN WHERE VCHRNO = @VCHRNO; DELETE FROM STOCKSUMMARY WHERE VCHRNO = @VCHRNO"
                                + string.Concat(headers.Select(h => "; DELETE FROM " + h.Table + " WHERE VCHRNO = @VCHRNO")) + (invoice ? "; DELETE FROM INVPROD WHERE VCHRNO = @VCHRNO" : ""), new { _model.VCHRNO }, tran);
                        }
                        else
                            _model.VCHRNO = NextNumber(con, Tables(headers), _model.VoucherPrefix, _model.DIVISION, _model.PhiscalID, tran);
                        // The type's name, as the lists compare it; posted at once unless the prefix posts late.
                        var main = new DynamicParameters(_model);
                        main.Add("VoucherType", _model.VoucherType.ToString());
                        main.Add("POSTED", con.ExecuteScalar<int>("SELECT COUNT(*) FROM LATEPOSTSETTING WHERE VOUCHERTYPE = @VoucherPrefix AND ENABLELATEPOST = 1", new { _model.VoucherPrefix }, tran) > 0 ? 0 : 1);
                        // The same parameters serve TRNMAIN and each extra header table, whose
                        // column lists are subsets or renames of these names.
                        con.Execute(Insert("TRNMAIN", MainColumns), main, tran);
                        foreach (var (table, columns) in headers)
                            con.Execute(Insert(table, columns), main, tran);
                        // ProdListWithDetailInfo is used when it is not null, else ProdList.
                        if (DoSaveProd)
                            foreach (var p in _model.ProdListWithDetailInfo ?? _model.ProdList)
                            {
                                // Quantities runs first because STOCKSUMMARY takes INQTY from
                                // REALQTY_IN and OUTQTY from RealQty; without it, a line carrying
                                // only Quantity would move no stock.
                                Quantities(p);
                                var args = new DynamicParameters(p);
                                // Every line takes the header's number, division, fiscal year and
                                // company, and the time of the save as STAMP.
                                args.Add("VCHRNO", _model.VCHRNO);
                                args.Add("DIVISION", _model.DIVISION);
                                args.Add("PhiscalID", _model.PhiscalID);
                                args.Add("COMPANYID", _model.COMPANYID);
                                args.Add("STAMP", DateTime.Now);
                                con.Execute(Insert("TRNPROD", ProdColumns), args, tran);
                                if (invoice)
                                    con.Execute(Insert("INVPROD", ProdColumns), args, tran);
                                if (DoSaveProdSummary)
                                    con.Execute(Insert("STOCKSUMMARY", "VCHRNO, MCODE, DIVISION, WAREHOUSE, BATCHID, BC, INQTY=REALQTY_IN, OUTQTY=RealQty, COMPANYID, STAMP"), args, tran);
                            }
                        if (DoSaveTran)
                            foreach (var t in _model.TrntranList ?? new System.Collections.ObjectModel.ObservableCollection<TrnTran>())
                            {
                                // Ledger lines are changed in place to carry the header's keys; a
                                // null TrntranList writes nothing.
                                t.VCHRNO = _model.VCHRNO;
                                t.DIVISION = _model.DIVISION;
                                t.PhiscalID = _model.PhiscalID;
                                con.Execute(Insert("TRNTRAN", TranColumns), t, tran);
                            }
                        // Reached only when every insert has succeeded, so the voucher is written
                        // whole or not at all.
                        tran.Commit();
                    }
                }
                return new FunctionResponse { status = "ok", result = new { _model.VCHRNO, _model.DIVISION, _model.PhiscalID } };
            }
            catch (Exception ex)
            {
                return new FunctionResponse { status = "error", result = ex.Message };
            }
        }

        /// <summary>
        /// A line that gives neither stock quantity moves its Quantity out on a sale, a purchase
        /// return or a debit note, and in on any other voucher.
        /// </summary>
        private void Quantities(TrnProd p)
        {
            // A line that already has either stock quantity is kept as given. PROFORMAINVOICE also
            // counts as outgoing. For example, Quantity 5 on a sales invoice sets RealQty 5, and
            // on a purchase invoice it sets REALQTY_IN 5.
            if (p.RealQty != 0 || p.REALQTY_IN != 0)
                return;
            var t = _model.VoucherType;
            if (t == VoucherTypeEnum.SALESINVOICE || t == VoucherTypeEnum.PURCHASERETURN || t == VoucherTypeEnum.DEBITNOTE || t == VoucherTypeEnum.PROFORMAINVOICE)
                p.RealQty = p.Quantity;
            else
                p.REALQTY_IN = p.Quantity;
        }

        public ResultToPrint getSavedVoucher(string vchrno, string div, string phiscalId)
        {
            using (var con = new SqlConnection(ConnString))
            {
                // The header is matched on number, division and fiscal year, while the item and
                // ledger lines are matched on the number only; a missing header leaves TrnMain
                // null.
                var args = new { vchrno, div, phiscalId };
                return new ResultToPrint
                {
                    TrnMain = con.QueryFirstOrDefault("SELECT * FROM TRNMAIN WHERE VCHRNO = @vchrno AND DIVISION = @div AND PhiscalID = @phiscalId", args),
                    ProdList = con.Query("SELECT * FROM TRNPROD WHERE VCHRNO = @vchrno", args),
                    TranList = con.Query("SELECT * FROM TRNTRAN WHERE VCHRNO = @vchrno", args)
                };
            }
        }

        /// <summary>
        /// "Original" for a bill not printed yet, else which copy this print is; the print is
        /// counted and logged with the user's remarks.
        /// </summary>
        public FunctionResponse GetReprintCaption(string vchrno, string div, string phiscalId, string userName, string remarks)
        {
            try
            {
                using (var con = new SqlConnection(ConnString))
                {
                    var args = new { vchrno, div, phiscalId, userName, remarks, host = Environment.MachineName };
                    // ExecuteScalar gives null only when no header row matches; a header whose
                    // PRINTCOUNT is null counts as 0.
                    int? printed = con.ExecuteScalar<int?>("SELECT ISNULL(PRINTCOUNT,0) FROM TRNMAIN WHERE VCHRNO = @vchrno AND DIVISION = @div AND PhiscalID = @phiscalId", args);
                    if (printed == null)
                        return new FunctionResponse { status = "error", result = "Voucher not found: " + vchrno };
                    // The answer uses the count read before this raise. For example, PRINTCOUNT 2
                    // answers "Copy of Original (2)" and leaves 3, and a first print answers
                    // "Original" and leaves 1.
                    con.Execute("UPDATE TRNMAIN SET PRINTCOUNT = ISNULL(PRINTCOUNT,0) + 1 WHERE VCHRNO = @vchrno AND DIVISION = @div AND PhiscalID = @phiscalId", args);
                    // Each print also writes one USERACTIVITYLOG row with the machine name and the
                    // user's remarks.
                    con.Execute("INSERT INTO USERACTIVITYLOG (USERNAME, FORMNAME, ACTIVITY, VCHRNO, REMARKS, STAMP, HOSTNAME) VALUES (@userName, 'Reprint', 'REPRINT', @vchrno, @remarks, GETDATE(), @host)", args);
                    return new FunctionResponse { status = "ok", result = printed == 0 ? "Original" : $"Copy of Original ({printed})" };
                }
            }
            catch (Exception ex)
            {
                return new FunctionResponse { status = "error", result = ex.Message };
            }
        }

        public void UpdateVoucherStatusToDatabase(string conn, string status)
        {
            // An empty or null status changes nothing.
            if (string.IsNullOrEmpty(status))
                return;
            UpdateMultiVoucherStatusToDatabase(conn, new List<VoucherStatus> { new VoucherStatus { VCHRNO = _model.VCHRNO, STATUS = status } });
        }

        public void UpdateMultiVoucherStatusToDatabase(string conn, List<VoucherStatus> list)
        {
            using (var con = new SqlConnection(conn))
            {
                // Given a list, Dapper runs the UPDATE once for each element, so an empty or null
                // list updates nothing.
                con.Execute("UPDATE TRNMAIN SET VoucherStatus = @STATUS WHERE VCHRNO = @VCHRNO", list ?? new List<VoucherStatus>());
            }
        }

        public async Task<FunctionResponse> getStockSettlement(ConnectingUser user, object q)
        {
            try
            {
                // A null query object gives a null number, which matches no row and is answered as
                // not found.
                string vchrno = (string)JObject.FromObject(q ?? new JObject())["VCHRNO"];
                using (var con = new SqlConnection(user.userConnectionString))
                {
                    var rows = (await con.QueryAsync("SELECT * FROM STOCKSETTLEMENT WHERE VCHRNO = @vchrno", new { vchrno })).ToList();
                    if (rows.Count == 0)
                        return new FunctionResponse { status = "error", result = "Stock settlement not found: " + vchrno };
                    return new FunctionResponse { status = "ok", result = rows };
                }
            }
            catch (Exception ex)
            {
                return new FunctionResponse { status = "error", result = ex.Message };
            }
        }

        /// <summary>
        /// Writes the settlement's lines under a new number (or its own, when it has one), with
        /// APPROVED as given.
        /// </summary>
        private async Task<FunctionResponse> SaveSettlement(ConnectingUser user, int approved, bool replace)
        {
            try
            {
                Defaults(user);
                // The prefix falls back to "SS" only after Defaults has tried VoucherAbbName.
                _model.VoucherPrefix ??= "SS";
                var lines = _model.ProdListWithDetailInfo ?? _model.ProdList;
                if (lines == null || lines.Count == 0)
                    return new FunctionResponse { status = "error", result = "Stock settlement has no items" };
                using (var con = new SqlConnection(user.userConnectionString))
                {
                    // replace is set only by editValueSaveStockSettlement. Without it, a
                    // settlement with no number takes a new one; one with a number has its rows
                    // deleted and rewritten under it.
                    if (replace)
                    {
                        // An edit needs a number that has rows to delete; otherwise it answers not
                        // found and writes nothing.
                        if (string.IsNullOrEmpty(_model.VCHRNO) || await con.ExecuteAsync("DELETE FROM STOCKSETTLEMENT WHERE VCHRNO = @VCHRNO", new { _model.VCHRNO }) == 0)
                            return new FunctionResponse { status = "error", result = "Stock settlement not found: " + _model.VCHRNO };
                    }
                    else if (string.IsNullOrEmpty(_model.VCHRNO))
                        _model.VCHRNO = NextNumber(con, new[] { "STOCKSETTLEMENT" }, _model.VoucherPrefix, _model.DIVISION, _model.PhiscalID);
                    else
                        await con.ExecuteAsync("DELETE FROM STOCKSETTLEMENT WHERE VCHRNO = @VCHRNO", new { _model.VCHRNO });
                    // Each line is a separate INSERT outside any transaction. The date defaults to
                    // today when TRNDATE is unset, the warehouse defaults to the header's
                    // MWAREHOUSE, and the mode comes from AdditionalObj.RETURNTYPE.
                    foreach (var p in lines)
                        await con.ExecuteAsync("INSERT INTO STOCKSETTLEMENT (VCHRNO, TRNDATE, MCODE, WAREHOUSE, QUANTITY, SETTLEMENTMODE, REMARKS, APPROVED) VALUES (@VCHRNO, @TRNDATE, @MCODE, @WAREHOUSE, @Quantity, @SETTLEMENTMODE, @REMARKS, @approved)",
                            new { _model.VCHRNO, TRNDATE = _model.TRNDATE == default ? DateTime.Today : _model.TRNDATE, p.MCODE, WAREHOUSE = p.WAREHOUSE ?? _model.MWAREHOUSE, p.Quantity, SETTLEMENTMODE = _model.AdditionalObj?.RETURNTYPE, p.REMARKS, approved });
                    return new FunctionResponse { status = "ok", result = "Stock settlement saved", savedvchrno = _model.VCHRNO };
                }
            }
            catch (Exception ex)
            {
                return new FunctionResponse { status = "error", result = ex.Message };
            }
        }

        public Task<FunctionResponse> saveStockSettlementApproval(ConnectingUser user)
        {
            // The two plain saves differ only in APPROVED: 0 here, waiting for approval, and 1 in
            // saveStockSettlement.
            return SaveSettlement(user, 0, false);
        }

        public Task<FunctionResponse> saveStockSettlement(ConnectingUser user)
        {
            return SaveSettlement(user, 1, false);
        }

        public Task<FunctionResponse> editValueSaveStockSettlement(ConnectingUser user)
        {
            // Rewrites the lines of an existing settlement with APPROVED 0.
            return SaveSettlement(user, 0, true);
        }

        /// <summary>
        /// Saves the voucher with its items and ledger lines, waiting for approval (APPROVED 0).
        /// </summary>
        public async Task<FunctionResponse> saveApprovalTransaction(ConnectingUser user)
        {
            // A missing mode means a new voucher. PrepareTranList runs with the system settings
            // before SaveData writes both the item lines and the ledger lines.
            _model.Mode ??= "NEW";
            _model.PrepareTranList(user.systemsettings);
            DoSaveProd = DoSaveTran = true;
            var res = SaveData(user);
            // APPROVED is set to 0 only after a successful save, on a new connection, outside
            // SaveData's transaction and outside its try.
            if (res.status == "ok")
                using (var con = new SqlConnection(user.userConnectionString))
                    await con.ExecuteAsync("UPDATE TRNMAIN SET APPROVED = 0 WHERE VCHRNO = @VCHRNO", new { _model.VCHRNO });
            return res;
        }

        /// <summary>
        /// Marks the stock transfer approved (APPROVED 1).
        /// </summary>
        public async Task<FunctionResponse> upateStockTransferApproval(ConnectingUser user)
        {
            try
            {
                using (var con = new SqlConnection(user.userConnectionString))
                {
                    // Only the APPROVED flag changes; zero affected rows means there is no header
                    // with that number.
                    int rows = await con.ExecuteAsync("UPDATE TRNMAIN SET APPROVED = 1 WHERE VCHRNO = @VCHRNO", new { _model.VCHRNO });
                    return rows == 0
                        ? new FunctionResponse { status = "error", result = "Voucher not found: " + _model.VCHRNO }
                        : new FunctionResponse { status = "ok", result = "Stock transfer approved" };
                }
            }
            catch (Exception ex)
            {
                return new FunctionResponse { status = "error", result = ex.Message };
            }
        }

        /// <summary>
        /// The points the bill earns by the active point setting (POINTSETTING): Points for each
        /// whole Amount of NETAMNT; none without a setting.
        /// </summary>
        public FunctionResponse calculateMemberPointForView(ConnectingUser user)
        {
            try
            {
                using (var con = new SqlConnection(user.userConnectionString))
                {
                    // Among active settings (STATUS 1 or null) with a positive Amount, the one
                    // with the lowest PointSettingID is used.
                    var setting = con.QueryFirstOrDefault("SELECT TOP 1 [Amount], [Points] FROM [dbo].[POINTSETTING] WHERE ISNULL([STATUS],1) = 1 AND [Amount] > 0 ORDER BY [PointSettingID]");
                    // Points count whole steps of Amount in NETAMNT. For example, NETAMNT 1250,
                    // Amount 100 and Points 2 give floor(12.5) × 2 = 24; a null Points gives 0.
                    decimal points = setting == null ? 0 : Math.Floor(_model.NETAMNT / (decimal)setting.Amount) * (decimal)(setting.Points ?? 0m);
                    return new FunctionResponse { status = "ok", result = new { _model.NETAMNT, POINTS = points } };
                }
            }
            catch (Exception ex)
            {
                return new FunctionResponse { status = "error", result = ex.Message };
            }
        }

        /// <summary>
        /// The lines of the voucher VCHRNO with each item's rate now (NEWRATE).
        /// </summary>
        public async Task<FunctionResponse> NewRateAdjustment(ConnectingUser user, dynamic p)
        {
            try
            {
                // The number is read from the VCHRNO property of the request object.
                string vchrno = (string)JObject.FromObject(p)["VCHRNO"];
                using (var con = new SqlConnection(user.userConnectionString))
                {
                    // The LEFT JOIN keeps lines whose item is not in MENUITEM, with NEWRATE null.
                    var rows = (await con.QueryAsync("SELECT P.*, M.RATE_A NEWRATE FROM TRNPROD P LEFT JOIN MENUITEM M ON M.MCODE = P.MCODE WHERE P.VCHRNO = @vchrno", new { vchrno })).ToList();
                    if (rows.Count == 0)
                        return new FunctionResponse { status = "error", result = "Voucher not found: " + vchrno };
                    return new FunctionResponse { status = "ok", result = rows };
                }
            }
            catch (Exception ex)
            {
                return new FunctionResponse { status = "error", result = ex.Message };
            }
        }

        /// <summary>
        /// Saves the rate adjustment as a voucher of ledger lines only.
        /// </summary>
        public Task<FunctionResponse> saveDebitNoteRateAdjustment(ConnectingUser user, TrnMainBaseModel model)
        {
            // A separate instance on the given model with only DoSaveTran set, so no TRNPROD or
            // STOCKSUMMARY rows are written and this instance's own voucher is left untouched.
            var save = new TrnmainSaveAndLoad(model) { ConnString = user.userConnectionString, DoSaveTran = true };
            model.Mode ??= "NEW";
            model.PrepareTranList(user.systemsettings);
            return Task.FromResult(save.SaveData(user));
        }

        /// <summary>
        /// Cancels an accounting voucher: its STATUS becomes CANCEL and its ledger lines go.
        /// </summary>
        public async Task<FunctionResponse> cancelAccountingVoucher(ConnectingUser user, TrnMainBaseModel model, bool ApplicationRegister, bool PubAccSynapse, bool FranchiseeRegister, bool posApi, bool IncenTrn1, bool IncenTrn2)
        {
            try
            {
                using (var con = new SqlConnection(user.userConnectionString))
                {
                    // The header stays, marked CANCEL; a second statement, with no transaction,
                    // then deletes only its TRNTRAN lines.
                    int rows = await con.ExecuteAsync("UPDATE TRNMAIN SET STATUS = 'CANCEL' WHERE VCHRNO = @VCHRNO", new { model.VCHRNO });
                    if (rows == 0)
                        return new FunctionResponse { status = "error", result = "Voucher not found: " + model.VCHRNO };
                    await con.ExecuteAsync("DELETE FROM TRNTRAN WHERE VCHRNO = @VCHRNO", new { model.VCHRNO });
                    return new FunctionResponse { status = "ok", result = model.VCHRNO + " cancelled" };
                }
            }
            catch (Exception ex)
            {
                return new FunctionResponse { status = "error", result = ex.Message };
            }
        }

        /// <summary>
        /// No linked server is configured for this program, so nothing is sent.
        /// </summary>
        public Task<FunctionResponse> syncDataToLinkedServer(ConnectingUser user, string type, string name, string json)
        {
            return Task.FromResult(new FunctionResponse { status = "error", result = "No linked server for " + name });
        }
    }

    /// <summary>
    /// The checks a voucher passes before it is saved.
    /// </summary>
    public class TransactionValidator
    {
        private readonly TrnMainBaseModel _model;
        private readonly ConnectingUser _user;

        public TransactionValidator(TrnMainBaseModel model, ConnectingUser user)
        {
            _model = model;
            _user = user;
        }

        /// <summary>
        /// The date must lie inside the fiscal year (PhiscalYear; the company's when none is given).
        /// </summary>
        public bool ValidateTrnDate(DateTime date, VoucherTypeEnum voucherType, string prefix, ref string message, string division, string phiscalId)
        {
            // A null fiscal year id falls back to the company's.
            phiscalId ??= _user.userProfile?.CompanyInfo?.PhiscalID;
            using (var con = new SqlConnection(_user.userConnectionString))
            {
                // A missing PhiscalYear row fails, and the reason is passed back through message.
                var year = con.QueryFirstOrDefault("SELECT BeginDate, EndDate FROM PhiscalYear WHERE PhiscalID = @phiscalId", new { phiscalId });
                if (year == null)
                {
                    message = "Fiscal year " + phiscalId + " not found";
                    return false;
                }
                // Both bounds are inclusive and times of day are ignored; a date at any hour of
                // the EndDate day passes, and the next day fails.
                if (date.Date < ((DateTime)year.BeginDate).Date || date.Date > ((DateTime)year.EndDate).Date)
                {
                    message = "Date " + date.ToString("yyyy-MM-dd") + " is outside fiscal year " + phiscalId;
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// NEW or EDIT mode, a number to edit, and at least one item on an item voucher.
        /// </summary>
        public FunctionResponse ValidateTransaction()
        {
            string error = null;
            // Checks run in order and only the first failure is reported. Mode must be exactly
            // "NEW" or "EDIT". Journal, contra, receipt and payment vouchers may have no items;
            // every other type needs a non-empty ProdList, and ProdListWithDetailInfo is not
            // looked at.
            if (_model.Mode != "NEW" && _model.Mode != "EDIT")
                error = "Mode must be NEW or EDIT";
            else if (_model.Mode == "EDIT" && string.IsNullOrEmpty(_model.VCHRNO))
                error = "Voucher number to edit is missing";
            else if (_model.VoucherType != VoucherTypeEnum.JOURNALVOUCHER && _model.VoucherType != VoucherTypeEnum.CONTRAVOUCHER && _model.VoucherType != VoucherTypeEnum.RECEIPTVOUCHER && _model.VoucherType != VoucherTypeEnum.PAYMENTVOUCHER
                && (_model.ProdList == null || _model.ProdList.Count == 0))
                error = "Voucher has no items";
            return error == null ? new FunctionResponse { status = "ok" } : new FunctionResponse { status = "error", result = error };
        }
    }
}
