using System.Collections.Generic;
using System.Threading.Tasks;
using ImsPosLibraryCore.BusinessModels;
using ImsPosLibraryCore.Models;

namespace ERPServer.DataAccess
{
    public partial class CommonDal
    {
        /// <summary>
        /// Saves each voucher of the list with its items and ledger lines, tagged with tag; the
        /// first that fails stops the rest. result lists the saved numbers.
        /// </summary>
        public Task<FunctionResponse> saveMultipletransaction(ConnectingUser user, List<MultipleVoucherList> list, string tag)
        {
            var saved = new List<string>();
            foreach (var voucher in list ?? new List<MultipleVoucherList>())
            {
                var model = voucher?.data;
                if (model == null)
                    return Task.FromResult(new FunctionResponse { status = "error", result = "A voucher has no data", result2 = saved });
                model.tag = tag;
                model.Mode ??= "NEW";
                model.PrepareTranList(user.systemsettings);
                var res = new TrnmainSaveAndLoad(model) { ConnString = user.userConnectionString, conUser = user, DoSaveProd = true, DoSaveTran = true }.SaveData(user);
                if (res.status != "ok")
                    return Task.FromResult(new FunctionResponse { status = "error", result = res.result, result2 = saved });
                saved.Add(model.VCHRNO);
            }
            return Task.FromResult(new FunctionResponse { status = "ok", result = saved });
        }
    }
}
