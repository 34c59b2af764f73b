using System.Linq;
using ImsPosLibraryCore.BusinessModels;
using ImsPosLibraryCore.Models;

namespace ERPServer.DataAccess
{
    /// <summary>
    /// Works a bill's amounts out again from its lines: each line's amount (quantity times rate,
    /// the item's selling rate when the line has none), its discount (INDDISCOUNTRATE percent),
    /// its VAT (the item's GST percent of the discounted amount) and net amount; then the bill's
    /// totals.
    /// </summary>
    public class SalesCalculation
    {
        public void reCalculate(TrnMainBaseModel model, ConnectingUser user)
        {
            decimal taxable = 0, nonTaxable = 0;
            foreach (var p in model.ProdList)
            {
                if (p.RATE == 0 && p.Product?.RATE_A != null)
                    p.RATE = p.Product.RATE_A.Value;
                p.AMOUNT = p.Quantity * p.RATE;
                if (p.INDDISCOUNTRATE != 0)
                    p.INDDISCOUNT = p.AMOUNT * p.INDDISCOUNTRATE / 100;
                decimal net = p.AMOUNT - p.INDDISCOUNT;
                decimal gst = p.Product?.GST ?? 0;
                p.VAT = net * gst / 100;
                p.NETAMOUNT = net + p.VAT;
                if (p.VAT != 0) taxable += net; else nonTaxable += net;
            }
            model.TOTAMNT = model.ProdList.Sum(p => p.AMOUNT);
            model.DCAMNT = model.ProdList.Sum(p => p.INDDISCOUNT);
            model.TAXABLE = taxable;
            model.NONTAXABLE = nonTaxable;
            model.VATAMNT = model.ProdList.Sum(p => p.VAT);
            model.NETAMNT = model.ProdList.Sum(p => p.NETAMOUNT);
        }
    }
}
