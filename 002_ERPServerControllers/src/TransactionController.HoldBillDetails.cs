/*
 * Reads a HOLDBILL_MAIN record with its customer and HOLDBILL_PROD lines, and fills each line with
 * item, batch, rate and unit data. It also saves a header and its lines by replacing them inside
 * one transaction, and requests an order tag from the user's ORDERSYNCURL. Both actions take the
 * caller's connection string from _appState on every request and send failures back as BadRequest
 * with the serialized exception message. The SNO returned when the header is inserted is copied
 * onto each line, and GetHoldBillDetails reads the lines back by that SNO.
 */
using System;
using Newtonsoft.Json;
using System.Threading.Tasks;
using System.Net.Http;
using ClosedXML.Excel;
using Dapper;
using System.Net.Mail;
using System.Net.Mime;
using System.Timers;
using System.Security.Cryptography;
using System.Collections.Concurrent;
using System.Text.Json.Serialization;
using System.Net.NetworkInformation;
using ImsPosLibraryCore.Models;
using ImsPosLibraryCore.BusinessModels;
using Microsoft.CSharp.RuntimeBinder;
using Microsoft.SqlServer.Server;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.NewtonsoftJson;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Microsoft.AspNetCore.StaticFiles;
using Microsoft.AspNetCore.Session;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Configuration.UserSecrets;
using System.Data.SqlClient;
using ERPServer.DataAccess;
using ImsPosLibraryCore.Core;
using System.Collections.Generic;
using ERPServer.Models.DataTables;
using System.Net.Http.Json;
using System.Net.Http.Headers;
using System.Data.Common;

namespace ERPServer.Controllers
{
    public partial class TransactionController : Controller
    {

        /// <summary>
        /// Returns the header with customer and lines. The whole object is serialized into
        /// FunctionResponse.result as a JSON string, so the client decodes the response and then
        /// decodes result again.
        /// </summary>
        public async Task<IActionResult> GetHoldBillDetails(ERPServer.Models.DataTables.HOLDBILL_MAIN param)
        {
            try
            {
                var conUser = _appState.GetConnectingUser(Request);

                if (conUser == null)
                    return BadRequest(JsonConvert.SerializeObject("The ConnectionString property has not been initialized."));
                string conString = conUser.userConnectionString;
                // One calculator instance serves every line of the bill.
                PriceCalculator priceCalculator = new PriceCalculator();

                // The connection is never opened here. Dapper opens a closed connection for each
                // query and closes it again afterwards.
                using (SqlConnection conn = new SqlConnection(conString))
                {
                    string selQry = $"SELECT * FROM HOLDBILL_MAIN WHERE SNO='{param.SNO}'";
                    var billMain = conn.QueryFirstOrDefault<ERPServer.Models.DataTables.HOLDBILL_MAIN>(selQry);

                    // The customer is a dynamic row. ORG_TYPE comes from a LEFT JOIN, so a
                    // customer whose GEO has no matching type is still returned, with ORG_TYPE
                    // null.
                    billMain.customer = conn.QueryFirstOrDefault(@"SELECT A.ACNAME,A.ACID,A.ADDRESS,A.PSTYPE,A.PMODE, T.OrgTypeName ORG_TYPE FROM RMD_ACLIST A LEFT JOIN ORGANIZATION_TYPE_MASTER T ON A.GEO=T.OrgTypeCode WHERE A.ACID=@ACID", new { ACID = billMain.PARAC });

                    string selQry1 = $"SELECT * FROM HOLDBILL_PROD WHERE SNO='{param.SNO}'";
                    billMain.holdBillProdList = new List<ERPServer.Models.DataTables.HOLDBILL_PROD>(conn.Query<ERPServer.Models.DataTables.HOLDBILL_PROD>(selQry1));

                    foreach (ERPServer.Models.DataTables.HOLDBILL_PROD item in billMain.holdBillProdList)
                    {
                        // A line without MCODE or BATCH is returned as stored. It gets no
                        // SELECTEDITEM, SELECTEDBATCH, ProductRates or ALTUNITLIST.
                        if (!string.IsNullOrEmpty(item.MCODE) && !string.IsNullOrEmpty(item.BATCH))
                        {
                            // The RIGHT JOIN keeps the item even when it has no stock rows. In
                            // that case STOCK is null, and ISNULL(B.COMPANYID,@COMPANYID) lets
                            // those rows pass the company filter. B.DIVISION is in the GROUP BY,
                            // so an item stocked in several divisions yields several rows, and
                            // QueryFirstOrDefault keeps the first.
                            string selItemQry = @"SELECT M.MCODE,SUM(B.INQTY-B.OUTQTY) STOCK,
                                                    M.MENUCODE,  M.DESCA, M.DESCB, M.BARCODE, M.BASEUNIT UNIT, M.PRATE_A PRATE, M.RATE_A RATE, M.VAT ISVAT, M.CRATE,M.PTYPE,M.ISUNKNOWN, M.EDATE,M.PARENT,M.MGROUP,M.SUPCODE,M.MRP,M.GST,M.GWEIGHT,M.MCAT
                                                      FROM DBO.STOCKSUMMARY B
                                                    RIGHT JOIN MENUITEM M ON B.MCODE = M.MCODE
                                                    WHERE   M.TYPE = 'A' AND ISNULL(M.DISCONTINUE,0)= 0  AND ISNULL(B.COMPANYID,@COMPANYID)=@COMPANYID	
                                                   AND M.MCODE=@MCODE					
                                                        GROUP BY B.MCODE,B.DIVISION,M.MENUCODE, M.MCODE, M.DESCA, M.DESCB, M.BARCODE, M.BASEUNIT, M.PRATE_A, M.RATE_A,M.VAT,M.CRATE,M.PTYPE,M.ISUNKNOWN, M.EDATE,M.PARENT,M.MGROUP,M.SUPCODE,M.MRP,M.GST,M.GWEIGHT,M.MCAT ";
                            item.SELECTEDITEM = conn.QueryFirstOrDefault(selItemQry, new { COMPANYID = conUser.userProfile.CompanyInfo.COMPANYID, MCODE = item.MCODE });

                            // The batch row must match MCODE and BATCHID exactly, and its
                            // BATCHCODE must contain BATCH. TOP 1 keeps a single row when the
                            // batch is stocked in several places. MRP falls back to M.RATE_B when
                            // the batch MRP is null or 0.
                            string selBatchQry = @"  SELECT TOP 1 S.MCODE,S.DIVISION,S.WAREHOUSE,S.INQTY - S.OUTQTY STOCK,P.BATCHCODE BATCH, S.BC BCODE
                               , M.DESCA,M.BASEUNIT UNIT, M.RATE_A,M.RATE_B, S.BRANCH,
							P.EXPDATE EXPIRY, P.MFGDATE,S.SCHEME SCHEMENAME, S.SCHEMERATE,S.ISSCHEMEBYAMOUNT ISSCHEMERATEBYAMOUNT,P.ID AS BATCHID,
                              CASE WHEN ISNULL(P.MRP,0)= 0 THEN M.RATE_B ELSE P.MRP END MRP,P.COSTPRICE,		
                              M.RATE_A SRATE,
                             M.PRATE_A PRATE,
                             M.CRATE CRATE,
                            S.STAMP
                        FROM DBO.STOCKSUMMARY S INNER JOIN DBO.MENUITEM M ON S.MCODE = M.MCODE
                        INNER JOIN DBO.BATCHPRICE_MASTER P ON P.ID=S.BATCHID
                        WHERE 
                         ISNULL(S.COMPANYID,@COMPANYID)=@COMPANYID 
                        AND  S.MCODE=@MCODE  AND P.BATCHCODE like '%' + @BATCH + '%' AND P.ID=@BATCHID";

                            item.SELECTEDBATCH = conn.QueryFirstOrDefault<ImsPosLibraryCore.Models.Models.BatchStock>(selBatchQry, new { COMPANYID = conUser.userProfile.CompanyInfo.COMPANYID, MCODE = item.MCODE, BATCH = item.BATCH, BATCHID = item.BATCHID });

                            // Rates are computed only when both lookups found a row. GST is passed
                            // as a fraction: a GST of 13 becomes 0.13. The customer code,
                            // category, user and the line's dates are passed through as they are.
                            if (item.SELECTEDBATCH != null && item.SELECTEDITEM != null)
                                item.ProductRates = priceCalculator.GetSalesRate_static(item.MCODE, item.BATCH, Convert.ToDouble(item.SELECTEDBATCH.MRP), Convert.ToDouble(item.SELECTEDITEM.GST) / 100, 0d, 0d, billMain.PARAC, item.SELECTEDITEM.MCAT, conUser, item.MFGDATE, item.EXPDATE);
                            // The base unit always appears with CONFACTOR 1 and ISDEFAULT 1.
                            // Alternate units that are not discontinued follow, with ISDEFAULT 2
                            // when flagged as default and 0 otherwise, so callers can tell the two
                            // kinds of default apart.
                            string altUnit = (
                        @"SELECT * FROM (
SELECT MCODE,BASEUNIT ALTUNIT,1 CONFACTOR,RATE_A RATE,1 AS ISDEFAULT , BARCODE BRCODE,BASEUNIT BASEUOM FROM MENUITEM WHERE MCODE=@MCODE  
UNION ALL 
select MCODE,ALTUNIT,CONFACTOR,RATE,CASE WHEN ISDEFAULT=1 THEN 2 ELSE 0 END ISDEFAULT,BRCODE,BASEUOM   FROM MULTIALTUNIT WHERE ISDISCONTINUE=0 AND MCODE=@MCODE 
						) AS A ");

                            item.ALTUNITLIST = new List<AlternateUnit>(conn.Query<AlternateUnit>(altUnit, new { MCODE = item.MCODE }));
                        }

                    }

                    return Ok(new FunctionResponse { status = "ok", result = JsonConvert.SerializeObject(billMain) });
                }

            }
            catch (Exception ex)
            {
                return BadRequest(JsonConvert.SerializeObject(ex.Message));
            }
        }

        /// <summary>
        /// Stores a header and its lines. An existing SNO is deleted and the record is inserted
        /// again, so the saved record gets the SNO generated by the insert, not the one the client
        /// sent.
        /// </summary>
        public async Task<IActionResult> SaveCaptain(ERPServer.Models.DataTables.HOLDBILL_MAIN param)
        {
            try
            {
                var conUser = _appState.GetConnectingUser(Request);

                if (conUser == null)
                    return BadRequest(JsonConvert.SerializeObject("The ConnectionString property has not been initialized."));
                string conString = conUser.userConnectionString;
                using (SqlConnection conn = new SqlConnection(conString))
                {
                    conn.Open();

                    using (SqlTransaction tran = conn.BeginTransaction())
                    {
                        try
                        {
                            // USER and COUNTER are both overwritten with the connected user,
                            // whatever the client sent.
                            param.USER = param.COUNTER = conUser.user;

                            if (param.SNO > 0)
                            {
                                // Lines are deleted before the header, child rows first. Both
                                // deletes are in the same transaction, so if the insert fails the
                                // old record comes back on rollback.
                                conn.Execute($"DELETE FROM HOLDBILL_PROD WHERE SNO={param.SNO}", transaction: tran);
                                conn.Execute($"DELETE FROM HOLDBILL_MAIN WHERE SNO={param.SNO}", transaction: tran);
                            }

                            string qryMaster = @" INSERT INTO HOLDBILL_MAIN(PARAC,REMARKS,[DATE],NETAMNT,COUNTER,INVOICETYPE,PAYMENTSTATUS,FLATDISRATE,FLATDISAMOUNT,[USER]) 
                                                             OUTPUT Inserted.SNO
                                                             VALUES(@PARAC,@REMARKS,@DATE,@NETAMNT,@COUNTER,@INVOICETYPE,@PAYMENTSTATUS,@FLATDISRATE,@FLATDISAMOUNT,@USER);";

                            string qryDetails = @"insert into HOLDBILL_PROD (SNO,MCODE,UNIT,Quantity,CONFACTOR,BATCH,BC,REMARKS,INVDISRATE,INVDISAMOUNT,MFGDATE,EXPDATE,PRATE,MRP,BATCHID)VALUES(@SNO,@MCODE,@UNIT,@Quantity,@CONFACTOR,@BATCH,@BC,@REMARKS,@INVDISRATE,@INVDISAMOUNT,@MFGDATE,@EXPDATE,@PRATE,@MRP,@BATCHID)";

                            // OUTPUT Inserted.SNO makes the insert return the new key, and
                            // ExecuteScalar reads it.
                            var SNO = conn.ExecuteScalar<int>(qryMaster, param, tran);

                            // Each line gets the new key, so the lines link to the freshly
                            // inserted header.
                            param.holdBillProdList.ForEach(x => x.SNO = SNO);

                            // Given a list, Dapper runs the insert once per element, all inside
                            // the transaction. An empty list inserts a header with no lines.
                            conn.Execute(qryDetails, param.holdBillProdList, tran);

                            tran.Commit();
                        }
                        catch (Exception e)
                        {
                            // Errors raised inside the transaction are rolled back and returned
                            // here. The outer catch handles failures before it starts, such as
                            // opening the connection.
                            tran.Rollback();
                            return BadRequest(JsonConvert.SerializeObject(e.Message));
                        }
                    }
                }

                return Ok(new FunctionResponse { status = "ok" });

            }
            catch (Exception ex)
            {
                return BadRequest(JsonConvert.SerializeObject(ex.Message));
            }
        }

        /// <summary>
        /// Takes the connecting user directly rather than reading it from the request, and returns
        /// a FunctionResponse instead of an HTTP result.
        /// </summary>
        public async Task<FunctionResponse> SendOrderTag(ImsPosLibraryCore.Models.ConnectingUser conUser,string orderid)
        {
            try
            {
                // The URL is built before orderid is checked, but it is used only after the check
                // passes.
                string url = conUser.ORDERSYNCURL + "/api/OrderSaveTag?orderid=" + orderid;
                string status = "error";
                // A null or empty orderid puts its error text in result. The other failure paths
                // put theirs in message.
                if (String.IsNullOrEmpty(orderid))
                { return new FunctionResponse { status = "error", result = "Invalid Order ID" }; }
                var strResponse = HttpGET(url);
                // Any non-null value from HttpGET counts as success. The content of the response
                // is not examined.
                if (strResponse != null)
                {
                    return new FunctionResponse { status = "ok",message= "Order Tag sent Successfully" };
                }
                return new FunctionResponse { status = "error", message = "Order Tag sent Failed" };

            }
            catch (Exception ex)
            {
                return new FunctionResponse { status = "error", result = ex.Message,message="Order Tag sent Failed" };
            }
        }

    }
}
