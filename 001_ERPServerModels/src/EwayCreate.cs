/*
 * Reads and writes e-way bill data for sale, stock-issue and debit-note vouchers in a SQL Server
 * database through Dapper. Each call opens its own connection from the caller's connection string.
 * The list methods join TRNMAIN with Transporter_Eway and SHIPPING_DETAIL, so each voucher shows
 * with any transport columns it has. queryEway loads bill headers from a stored procedure and
 * fills each one with item rows from queryEwayItemAsync. updateTableRow inserts or updates
 * transport details for one voucher, and updateEway writes e-way numbers for many vouchers in one
 * transaction; public methods report "ok" with data or "error" with the exception message.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Dapper;
using ImsPosLibraryCore.Models;

namespace ERPServer.Models
{
    /// <summary>
    /// Has no fields, so each method works only from its arguments and the database.
    /// </summary>
    public class EwayCreate
    {
        /// <summary>
        /// Lists today's vouchers whose numbers start with TI, IS or DN, leaving out rows whose
        /// CNDN_MODE is set to a non-zero value.
        /// </summary>
        public async Task<FunctionResponse> getAllTodayEwayList(ConnectingUser conUser)
        {
            string conString = conUser.userConnectionString;
            using (SqlConnection con = new SqlConnection(conString))
            {
                try
                {
                    // The same string is used as both ends of the BETWEEN, so the range covers a
                    // single date value.
                    string today = DateTime.Now.ToString("MM/dd/yyyy");
                    // The Date column is rendered with style 103 (dd/mm/yyyy). B.* brings every
                    // Transporter_Eway column, which is null for vouchers without a row there
                    // because of the left join.
                    string sql = $@"select convert(varchar(10),A.TRNDATE,103) as [Date],A.NETAMNT as Amount,A.TRNUSER as [Counter],A.BILLTO
                                    as Customer,B.*, A.VCHRNO from TRNMAIN A left join Transporter_Eway B ON A.VCHRNO = B.VCHRNO 
                                    left join SHIPPING_DETAIL spd on spd.VCHRNO = A.VCHRNO
                                    where (A.VCHRNO like 'TI%' OR A.VCHRNO like 'IS%' OR A.VCHRNO like 'DN%') 
                                    AND  ISNULL(CNDN_MODE,0)=0 AND A.TRNDATE 
                                    between '{today}' AND '{today}'";
                    // This is an untyped query, so each row comes back as a dynamic object keyed
                    // by column name.
                    var result = await con.QueryAsync(sql);
                    return new FunctionResponse { status = "ok", result = result };
                }
                catch (Exception ex)
                {
                    // On failure, only the exception message reaches the caller.
                    return new FunctionResponse { status = "error", result = ex.Message };

                }
            }
        }

        /// <summary>
        /// Builds one Eway document for the voucher, with a list of bill headers, each carrying its
        /// item lines.
        /// </summary>
        public async Task<FunctionResponse> queryEway(string vchrno, ConnectingUser conuser)
        {
            try
            {
                string constring = conuser.userConnectionString;
                List<EwayMain> mains;
                using (SqlConnection con = new SqlConnection(constring))
                {
                    // The stored procedure receives the voucher as its vchrno parameter and runs
                    // synchronously on this connection.
                    mains = con.Query<EwayMain>("SP_Get_Eway_Master", new { vchrno = vchrno }, commandType: CommandType.StoredProcedure).ToList();
                    foreach (var main in mains)
                    {
                        // An empty toPlace is turned into null. Any other value passes through
                        // unchanged.
                        if (main.toPlace == "")
                        {
                            main.toPlace = null;
                        }
                        // Items are looked up by each header's docNo rather than by the vchrno
                        // argument. Each lookup opens a separate connection inside
                        // queryEwayItemAsync.
                        main.itemList = await queryEwayItemAsync(main.docNo, constring);
                        // mainHsnCode copies the hsnCode of the first item returned. Any exception
                        // in this loop ends in the error response below.
                        main.mainHsnCode = main.itemList.FirstOrDefault().hsnCode;
                    }
                }

                // The version string is fixed, and billLists holds the headers in stored-procedure
                // order.
                Eway eway = new Eway { version = "1.0.1118", billLists = mains };
                return new FunctionResponse { status = "ok", result = eway };
            }
            catch (Exception ex)
            {
                return new FunctionResponse { status = "error", result = ex.Message };

            }
        }
        /// <summary>
        /// Returns the item lines of one voucher as EwayItem objects, or null when anything fails.
        /// </summary>
        private async Task<List<EwayItem>> queryEwayItemAsync(string vchrno, string constring)
        {
            try
            {
                using (SqlConnection con = new SqlConnection(constring))
                {
                    // Tax rates depend on PSTYPE. If GSTRATE is 18, a non-Interstate line gets
                    // sgstRate 9.00, cgstRate 9.00 and igstRate 0, while an Interstate line gets
                    // igstRate 18.00 and 0 for both halves. Cess is always 0, and the inner join
                    // to MENUITEM drops lines whose MCODE has no menu item.
                    string stringSql = @"SELECT A.MCODE itemNo,ITEMDESC productName,ITEMDESC productDesc,M.hsnCode hsnCode,QUANTITY quantity,
                UNIT qtyUnit,cast(A.TAXABLE as decimal(18,2)) taxableAmount,
                CASE WHEN PSTYPE = 'Interstate' THEN 0 ELSE  cast(A.GSTRATE/2 as decimal(18,2)) END sgstRate,
                CASE WHEN PSTYPE = 'Interstate' THEN 0 ELSE  cast(A.GSTRATE/2 as decimal(18,2)) END cgstRate,
                CASE WHEN PSTYPE = 'Interstate' THEN  cast(A.GSTRATE as decimal(18,2)) ELSE 0 END igstRate,
                0 cessRate,0 cessNonAdvol FROM TRNPROD A INNER JOIN TRNMAIN B ON A.VCHRNO=B.VCHRNO 
                LEFT JOIN RMD_ACLIST C ON B.PARAC = C.ACID
                INNER JOIN MENUITEM M ON A.MCODE=M.MCODE
                WHERE B.vchrno = @vchrno";
                    return (await con.QueryAsync<EwayItem>(stringSql, new { vchrno })).ToList();
                }
            }
            catch (Exception)
            {
                // The exception is swallowed here, so callers see null instead of an error
                // message.
                return null;
            }
        }
        /// <summary>
        /// Lists vouchers of one type between two dates taken from dateObj.data.type, from and to.
        /// </summary>
        public async Task<FunctionResponse> EwayFromDateRange(dynamic dateObj, ConnectingUser conUser)
        {
            string conString = conUser.userConnectionString;
            using (SqlConnection con = new SqlConnection(conString))
            {
                // The type is mapped to a voucher prefix, so "Sales" becomes TI and matches
                // numbers like TI.... Because this runs before the try, a failure reading
                // dateObj.data.type reaches the caller as an exception rather than an error
                // response.
                string type = getVoucherType(dateObj.data.type.ToString());
                try
                {
                    // The casts to object let Convert.ToString bind at compile time. The dates
                    // then go to SQL Server as string parameters.
                    string from = Convert.ToString((object)dateObj.data.from);
                    string to = Convert.ToString((object)dateObj.data.to);
                    // Unlike the list of today's vouchers, this query has no CNDN_MODE filter.
                    string sql = $@"
                                    select convert(varchar(10),A.TRNDATE,103) as [Date],A.NETAMNT as Amount,A.TRNUSER as [Counter],A.BILLTO
                                    as Customer,B.*, A.VCHRNO from TRNMAIN A left join Transporter_Eway B ON A.VCHRNO = B.VCHRNO 
                                    left join SHIPPING_DETAIL spd on spd.VCHRNO = A.VCHRNO
                                    where (A.VCHRNO like '{type}%') AND A.TRNDATE
                                    between @from AND @to";
                    var result = await con.QueryAsync(sql, new { from, to });
                    return new FunctionResponse { status = "ok", result = result };
                }
                catch (Exception ex)
                {
                    return new FunctionResponse { status = "error", result = ex.Message };

                }
            }
        }
        /// <summary>
        /// Maps a voucher type name to its two-letter number prefix. Any other name, including an
        /// empty one, yields "404".
        /// </summary>
        public string getVoucherType(string type)
        {
            switch (type)
            {
                case "StockIssue":
                    return "IS";
                case "Sales":
                    return "TI";
                case "PurchaseReturn":
                    return "DN";
                default:
                    return "404";

            }
        }
        /// <summary>
        /// Stores the e-way numbers in saveObject.data against their vouchers, either all of them
        /// or none.
        /// </summary>
        public async Task<FunctionResponse> updateEway(ConnectingUser conUser, dynamic saveObject)
        {
            try
            {
                // A null saveObject returns this error without touching the database.
                if (saveObject == null)
                {
                    var response = new FunctionResponse { status = "error", result = "Data doesnot match" };
                    return response;
                }

                string conString = conUser.userConnectionString;
                using (SqlConnection con = new SqlConnection(conString))
                {
                    // The connection is opened explicitly because BeginTransaction needs an open
                    // connection.
                    con.Open();
                    var oleDbTransaction = con.BeginTransaction();
                    try
                    {
                        // Only EWAYNO changes for each entry. A VCHRNO with no Transporter_Eway
                        // row updates nothing and raises no error.
                        foreach (var data in saveObject.data)
                        {
                            string sql = "update Transporter_Eway set " +
                                        "EWAYNO=@EWAYNO" +
                                        " where VCHRNO=@VCHRNO";
                            con.Execute(sql, new { EWAYNO = Convert.ToString((object)data.EWAYNO), VCHRNO = Convert.ToString((object)data.VCHRNO) }, oleDbTransaction);
                        }
                        // The commit runs only after every update succeeds. Any failure rolls all
                        // of them back and is rethrown to the outer catch, which turns it into an
                        // error response.
                        oleDbTransaction.Commit();
                        // On success, the caller gets back the same object it sent.
                        var response = new FunctionResponse { status = "ok", result = saveObject };
                        return response;
                    }
                    catch (Exception)
                    {
                        oleDbTransaction.Rollback();
                        throw;
                    }
                }
            }
            catch (Exception ex)
            {
                var response = new FunctionResponse { status = "error", result = ex.Message };
                return response;

            }
        }
        /// <summary>
        /// Saves the transport details in saveObject.data for one voucher. It updates the existing
        /// Transporter_Eway row or inserts a new one.
        /// </summary>
        public async Task<FunctionResponse> updateTableRow(ConnectingUser conUser, dynamic saveObject)
        {
            try
            {

                using (SqlConnection con = new SqlConnection(conUser.userConnectionString))
                {
                    var data = saveObject.data;

                    // The null check covers only data. A null saveObject throws on the line above
                    // and ends in the catch below.
                    if (saveObject.data == null)
                    {
                        return new FunctionResponse { status = "error", result = "Data doesnot match" };
                    }
                    // STAMP is overwritten with today's date as MM/dd/yyyy. This also changes the
                    // data object returned to the caller.
                    data.STAMP = DateTime.Now.ToString("MM/dd/yyyy");
                    // Every value, including dates, distance and box count, is sent as a string,
                    // so SQL Server converts them to the column types.
                    var parameters = new
                    {
                        TRANSPORTER = Convert.ToString((object)data.TRANSPORTER),
                        VEHICLENO = Convert.ToString((object)data.VEHICLENO),
                        PERSON = Convert.ToString((object)data.PERSON),
                        VEHICLENAME = Convert.ToString((object)data.VEHICLENAME),
                        DRIVERNAME = Convert.ToString((object)data.DRIVERNAME),
                        TOTALBOX = Convert.ToString((object)data.TOTALBOX),
                        MODE = Convert.ToString((object)data.MODE),
                        LRNO = Convert.ToString((object)data.LRNO),
                        LRDATE = Convert.ToString((object)data.LRDATE),
                        DISTANCE = Convert.ToString((object)data.DISTANCE),
                        STAMP = Convert.ToString((object)data.STAMP),
                        TRANSPORTERID = Convert.ToString((object)data.TRANSPORTERID),
                        VCHRNO = Convert.ToString((object)data.VCHRNO)
                    };
                    string sql = string.Empty;
                    // The choice between update and insert depends on whether a row for the
                    // VCHRNO already exists.
                    if (con.ExecuteScalar<int>("select count(1) from transporter_eway where vchrno =@VCHRNO", parameters) > 0)
                    {
                        // The update overwrites every transport column for the voucher. Fields
                        // missing from the input are written as null.
                        sql = "update Transporter_Eway set " +
                                "TRANSPORTER=@TRANSPORTER" +
                                ",VEHICLENO=@VEHICLENO" +
                                ",PERSON=@PERSON" +
                                ",VEHICLENAME=@VEHICLENAME" +
                                ",DRIVERNAME=@DRIVERNAME" +
                                ",TOTALBOX=@TOTALBOX" +
                                ",MODE=@MODE" +
                                ",LRNO=@LRNO" +
                                ",LRDATE=@LRDATE" +
                                ",DISTANCE=@DISTANCE" +
                                ",STAMP=@STAMP" +
                                ",TRANSPORTERID=@TRANSPORTERID" +
                                " where VCHRNO=@VCHRNO";
                    }
                    else
                    {
                        // The column list and the VALUES list must stay in the same order.
                        sql = @"INSERT INTO Transporter_Eway (
                                TRANSPORTER,
                                VEHICLENO,
                                PERSON,
                                VEHICLENAME,
                                DRIVERNAME,
                                TOTALBOX,
                                MODE,
                                LRNO,
                                LRDATE,
                                DISTANCE,
                                STAMP,
                                TRANSPORTERID,
                                VCHRNO) Values(@TRANSPORTER,@VEHICLENO,@PERSON,@VEHICLENAME,@DRIVERNAME,@TOTALBOX,@MODE,@LRNO,@LRDATE,@DISTANCE,@STAMP,@TRANSPORTERID,@VCHRNO)";
                    }
                    // Dapper opens the closed connection for this statement and for the count
                    // above.
                    con.Execute(sql, parameters);
                    // The returned data includes the new STAMP value.
                    var response = new FunctionResponse { status = "ok", result = data };
                    return response;
                }
            }
            catch (Exception ex)
            {
                var response = new FunctionResponse { status = "error", result = ex.Message };
                return response;
            }
        }
        /// <summary>
        /// Returns every transporter name, aliased as TRANSPORTER to match the column name used by
        /// the transport rows.
        /// </summary>
        public async Task<FunctionResponse> getAllTransporterName(ConnectingUser conUser)
        {
            string conString = conUser.userConnectionString;
            using (SqlConnection con = new SqlConnection(conString))
            {
                try
                {
                    string sql = $@"select Name as TRANSPORTER from Transporter_Master";
                    var result = await con.QueryAsync(sql);
                    return new FunctionResponse { status = "ok", result = result };
                }
                catch (Exception ex)
                {
                    return new FunctionResponse { status = "error", result = ex.Message };

                }
            }
        }

        // The controller hands the EwayCreate itself first; these run the methods above on it.
        public Task<FunctionResponse> EwayFromDateRange(EwayCreate u, dynamic dateObj, ConnectingUser conUser)
        {
            // Casting to object makes the call bind at compile time to the two-argument overload,
            // which returns a typed Task rather than dynamic.
            return u.EwayFromDateRange((object)dateObj, conUser);
        }

        public Task<FunctionResponse> updateEway(EwayCreate u, ConnectingUser conUser, dynamic saveObject)
        {
            // Same static binding as above, this time to the two-argument updateEway.
            return u.updateEway(conUser, (object)saveObject);
        }

        public Task<FunctionResponse> updateTableRow(EwayCreate u, ConnectingUser conUser, dynamic saveObject)
        {
            // Same static binding, this time to the two-argument updateTableRow.
            return u.updateTableRow(conUser, (object)saveObject);
        }
    }
}
