using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Dapper;
using ImsPosLibraryCore.Models;
using Microsoft.Data.SqlClient;

namespace ERPServer.DataAccess
{
    /// <summary>
    /// Bill printing: the print log (PRINTLOG) of each voucher, the title and copy caption a
    /// print gets from it, and the bill and business dashboard as printable text.
    /// </summary>
    public class PrintDataAccess
    {
        /// <summary>How many times the voucher was printed.</summary>
        public async Task<int> GetPrintTitle(string VCHRNO, string PhiscalID, string DIVISION, ConnectingUser user, string title)
        {
            using (var con = new SqlConnection(user.userConnectionString))
                return await con.ExecuteScalarAsync<int>("SELECT COUNT(*) FROM [dbo].[PRINTLOG] WHERE [VCHRNO] = @VCHRNO AND [PhiscalID] = @PhiscalID AND [DIVISION] = @DIVISION", new { VCHRNO, PhiscalID, DIVISION });
        }

        /// <summary>The title (Item1) and copy caption (Item2) of the voucher's next print.</summary>
        public async Task<(string, string)> GetReprintCaption(string VCHRNO, string PhiscalID, string DIVISION, ConnectingUser user)
        {
            int printed = await GetPrintTitle(VCHRNO, PhiscalID, DIVISION, user, null);
            return printed == 0 ? ("Tax Invoice", "") : ("Invoice", $"Copy of Original ({printed})");
        }

        public async Task SavePrintLog(string VCHRNO, string DIVISION, string TRNUSER, string PhiscalID, ConnectingUser user)
        {
            using (var con = new SqlConnection(user.userConnectionString))
                await con.ExecuteAsync("INSERT INTO [dbo].[PRINTLOG] ([VCHRNO], [DIVISION], [PhiscalID], [TRNUSER], [PRINTDATE]) VALUES (@VCHRNO, @DIVISION, @PhiscalID, @TRNUSER, GETDATE())", new { VCHRNO, DIVISION, PhiscalID, TRNUSER });
        }

        /// <summary>The bill as printable text: company, voucher type, title, caption, party, item lines, total.</summary>
        public Task<string> getDynamicBillString(ConnectingUser user, VoucherTypeEnum voucherType, string VCHRNO, string DIVISION, string PhiscalID, bool isReprint, string title, string caption)
        {
            return BillText(user.userConnectionString, voucherType, VCHRNO, DIVISION, PhiscalID, title, caption);
        }

        /// <summary>
        /// The bill as printable text: company, voucher type, the headings that are not empty,
        /// party, item lines and total (Login.getDynamicBillStringTest prints through it too).
        /// </summary>
        public static async Task<string> BillText(string connectionString, VoucherTypeEnum voucherType, string VCHRNO, string DIVISION, string PhiscalID, params string[] headings)
        {
            using (var con = new SqlConnection(connectionString))
            {
                var main = await con.QueryFirstOrDefaultAsync("SELECT [VCHRNO], [TRNDATE], [BILLTO], [NETAMNT] FROM [dbo].[TRNMAIN] WHERE [VCHRNO] = @VCHRNO AND [PhiscalID] = @PhiscalID AND [DIVISION] = @DIVISION", new { VCHRNO, PhiscalID, DIVISION });
                if (main == null)
                    throw new Exception("Voucher not found: " + VCHRNO);
                var items = await con.QueryAsync("SELECT P.[MCODE], M.[DESCA], P.[QUANTITY], P.[RATE], P.[AMOUNT] FROM [dbo].[TRNPROD] P LEFT JOIN [dbo].[MENUITEM] M ON P.[MCODE] = M.[MCODE] WHERE P.[VCHRNO] = @VCHRNO", new { VCHRNO });
                string companyName = await con.ExecuteScalarAsync<string>("SELECT TOP 1 [NAME] FROM [dbo].[COMPANY]");
                var bill = new StringBuilder();
                bill.AppendLine(companyName).AppendLine(voucherType.ToString());
                foreach (string heading in headings.Where(h => !string.IsNullOrEmpty(h)))
                    bill.AppendLine(heading);
                bill.AppendLine($"Bill No: {main.VCHRNO}  Date: {Convert.ToDateTime(main.TRNDATE):yyyy-MM-dd}");
                bill.AppendLine($"Bill To: {main.BILLTO}");
                foreach (var item in items)
                    bill.AppendLine($"{item.MCODE} {item.DESCA} {Convert.ToDecimal(item.QUANTITY):0.##} x {Convert.ToDecimal(item.RATE):0.00} = {Convert.ToDecimal(item.AMOUNT):0.00}");
                bill.AppendLine($"Net Amount: {Convert.ToDecimal(main.NETAMNT):0.00}");
                return bill.ToString();
            }
        }

        /// <summary>The business dashboard as printable text: the count and total of each voucher type.</summary>
        public async Task<string> getDashboardString(ConnectingUser user)
        {
            using (var con = new SqlConnection(user.userConnectionString))
            {
                string companyName = await con.ExecuteScalarAsync<string>("SELECT TOP 1 [NAME] FROM [dbo].[COMPANY]");
                var rows = await con.QueryAsync("SELECT SUBSTRING([VCHRNO], 1, 2) AS VTYPE, COUNT(*) AS VOUCHERS, SUM(ISNULL([NETAMNT], 0)) AS TOTAL FROM [dbo].[TRNMAIN] GROUP BY SUBSTRING([VCHRNO], 1, 2) ORDER BY SUBSTRING([VCHRNO], 1, 2)");
                var text = new StringBuilder();
                text.AppendLine(companyName).AppendLine("Business Dashboard");
                foreach (var row in rows)
                    text.AppendLine($"{row.VTYPE}: {row.VOUCHERS} vouchers, {Convert.ToDecimal(row.TOTAL):0.00}");
                return text.ToString();
            }
        }
    }
}
