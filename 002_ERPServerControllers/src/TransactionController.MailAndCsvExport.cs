/*
 * Handles account emailing and CSV exports, plus a stock-adjustment endpoint, each opening SQL
 * Server connections on the calling user's connection string from _appState. SendMail looks up an
 * account's email and company ID and passes the HTML and a sanitized file name to generatePdf.
 * downloadCustomerCsv writes customer rows to a temporary CSV, returns its bytes and deletes the
 * file. ExportToExcel turns product lines into a CSV and hands it to SendEmail. The
 * stock-adjustment action returns 200 only when its helper reports status "ok".
 */
using Dapper;
using ERPServer.DataAccess.Helper.Extensions;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using Microsoft.AspNetCore.Mvc;
using ERPServer.Options;
using ImsPosLibraryCore.Models;
using System.Data;
using System.Data.SqlClient;
using ImsPosLibraryCore.BusinessModels;
using Microsoft.AspNetCore.Authorization;
using ERPServer.DataAccess;
using ClosedXML.Excel;
using System.IO;

namespace ERPServer.Controllers
{
    public partial class TransactionController : Controller
    {
        public void SendMail([FromBody] object param)
        {
            // A body that is not a JObject makes obj null, and a missing key makes GetValue return
            // null, so either case throws on ToString.
            var obj = param as JObject;
            string html = obj.GetValue("html").ToString();
            string voucher = obj.GetValue("voucherno").ToString();
            string prac = obj.GetValue("prac").ToString();
            ConnectingUser conUser = _appState.GetConnectingUser(base.Request);
            using (SqlConnection data_connection = new SqlConnection(conUser.userConnectionString))
            {
                // ExecuteScalar gives the first column of the first row, or null when no account
                // has this ACID.
                string e_mail = data_connection.ExecuteScalar<string>("select EMAIL from RMD_ACLIST where ACID=@prac", new { prac });
                string CompanyID = data_connection.ExecuteScalar<string>("select COMPANYID from RMD_ACLIST where ACID=@prac", new { prac });
                // For voucher "SI-12" and company "C1" this gives "SI-12-C1-" followed by the
                // current tick count, so repeated calls get distinct names.
                string filename = voucher + "-" + CompanyID + "-" + DateTime.Now.Ticks.ToString();
                // An account without an email stops here, before any PDF is generated.
                if (string.IsNullOrEmpty(e_mail))
                    return;
                string pdfpath = generatePdf(html, ToFileNamePart(filename));
            }
        }

        private static string ToFileNamePart(string name)
        {
            // Splitting on every invalid file-name character and rejoining with "_" replaces each
            // one, so "A/B:C" becomes "A_B_C".
            return string.Join("_", name.Split(Path.GetInvalidFileNameChars()));
        }

        [HttpGet]
        [Authorize]
        [Route("api/downloadCustomerCsv")]
        public async Task<IActionResult> downloadCustomerCsv()
        {
            var tempFilePath = Path.GetTempPath();
            // GetTempPath ends with a directory separator, so plain concatenation forms a valid
            // path.
            var filePath = tempFilePath + $"Customers_{DateTime.Now.Ticks}.csv";
            try
            {
                ConnectingUser Objuser = _appState.GetConnectingUser(base.Request);
                string cn = Objuser.userConnectionString;
                var ds = new DataSet();
                string sql2;
                using (SqlConnection datacon = new SqlConnection(cn))
                {
                    // Only accounts with PTYPE 'C' whose ACID starts with "PA" are exported.
                    sql2 = "SELECT * FROM RMD_ACLIST" + " WHERE PTYPE='C' AND acid LIKE 'PA%' ";
                    // Fill opens and closes the connection itself when it is not already open.
                    new SqlDataAdapter(sql2, datacon).Fill(ds);
                }
                var  dt = ds.Tables[0];
                dt.WriteToCsvFile(filePath);
                // The bytes are read into memory so the response no longer needs the file that the
                // finally block deletes.
                byte[] fileBytes = System.IO.File.ReadAllBytes(filePath);
                return await Task.FromResult(File(fileBytes, "application/csv", "Customers_" + Objuser.userProfile.CompanyInfo.COMPANYID + ".csv"));
            }
            catch (Exception ex)
            {
                // Any failure, including a null profile or company, becomes a 400 carrying the
                // exception message.
                return new BadRequestObjectResult(ex.Message);
            }
            finally
            {
                if (System.IO.File.Exists(filePath))
                    System.IO.File.Delete(filePath);
            }
        }
        public FunctionResponse ExportToExcel(TrnMainBaseModel tran, List<TrnProd> prodlist, string filename, string email, string voucherNo, ConnectingUser conUser, string msg1 = "", string msg2 = "")
        {
            try
            {
                Company c = conUser.userProfile.CompanyInfo;
                string desp = string.Empty;
                // The header is msg1, then company name, ID, address and phone, followed by a line
                // break and padding spaces.
                string companydetail = $"{msg1} from {c.NAME}({c.COMPANYID}),{c.ADDRESS},{c.TELA}" +
                                    $"\r\n                                    ";
                var dt = new DataTable();
                // Two calls with the same filename share this temp path, so the later one
                // overwrites the earlier file.
                var filepath = Path.GetTempPath() + ToFileNamePart(filename) + ".csv";
                dt.Columns.Add("ITEM  CODE");
                dt.Columns.Add("ITEM DESCRIPTION");
                dt.Columns.Add("UNIT");
                dt.Columns.Add("QUANTITY");
                dt.Columns.Add("RATE");
                dt.Columns.Add("MRP");
                dt.Columns.Add("AMOUNT");
                dt.Columns.Add("DIS%");
                dt.Columns.Add("DIS AMT");
                dt.Columns.Add("VAT");
                dt.Columns.Add("NET AMT");
                dt.Columns.Add("REMARKS");
                dt.Columns.Add("PO Date");
                foreach (var d in prodlist)
                {
                    // The values follow the thirteen columns in order; NET AMT is AMOUNT plus VAT,
                    // and every row repeats the transaction date.
                    dt.Rows.Add(new Object[] { 
                    d.MENUCODE,d.ITEMDESC,d.ALTUNIT,d.Quantity,d.ALTRATE,d.MRP,d.AMOUNT,d.INDDISCOUNTRATE,
                    d.INDDISCOUNT,d.VAT,d.AMOUNT+d.VAT,d.REMARKS,tran.TRNDATE
                    });
                }
                dt.WriteToCsvFile(filepath);
                // The subject is msg2 followed by the voucher number, and SendEmail's status and
                // message are copied into the returned response.
                var res = SendEmail(email, msg2 + voucherNo, companydetail, filepath, conUser);
                return new FunctionResponse { status = res.status, result = res.message };
            }
            catch (Exception ex)
            {
                // Exceptions are reported as status "error" rather than thrown to the caller.
                return new FunctionResponse { status = "error", result = ex.Message };
            }
        }
        [HttpPost]
        [Authorize]
        [Route("api/calculateStockAdjustment")]
        public async Task<IActionResult> calculateStockAdjustment([FromBody] object data)
        {
            try
            {
                ConnectingUser conUser = _appState.GetConnectingUser(base.Request);

                var result = await calculateStockAdjustment(conUser, data);
                // A status of "ok" serializes the whole response with _serializerSettings; any
                // other status serializes only its result.
                if (result.status == "ok")
                {
                    var json = JsonConvert.SerializeObject(result, _serializerSettings);
                    return new OkObjectResult(json);
                }
                else
                {
                    return new BadRequestObjectResult(JsonConvert.SerializeObject(result.result));
                }
            }
            catch (Exception ex)
            {
                return new BadRequestObjectResult(JsonConvert.SerializeObject(ex.Message));
            }
        }
        public async Task<FunctionResponse> calculateStockAdjustment(ImsPosLibraryCore.Models.ConnectingUser conUser, object data)
        {
            // The response is created with status "ok" and an empty result.
            FunctionResponse resp = new FunctionResponse()
            {
                status = "ok",
                result = ""
            };
            return resp;
        }

    }
}
