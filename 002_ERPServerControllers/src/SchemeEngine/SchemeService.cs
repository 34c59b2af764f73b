using System.Collections.Generic;
using ImsPosLibraryCore.BusinessModels.DMS_Scheme;
using ImsPosLibraryCore.Models;
using SchemeEngine.Interface;

namespace SchemeEngine
{
    /// <summary>
    /// The scheme of each line on its own (DMS_Scheme.dmsIndividualScheme): amount is qty x rate
    /// less the primary discount. A request without lines gives an empty list.
    /// </summary>
    public class SchemeService : ISchemeService
    {
        private readonly DMS_Scheme _dmsScheme;

        public SchemeService(DMS_Scheme dmsScheme)
        {
            _dmsScheme = dmsScheme;
        }

        public FunctionResponse<List<SchemeReturnModel>> GetSchemeDetails(ConnectingUser conUser, FunctionRequest<List<SchemeRequest>> req)
        {
            var schemes = new List<SchemeReturnModel>();
            foreach (var line in req?.data ?? new List<SchemeRequest>())
            {
                var scheme = _dmsScheme.dmsIndividualScheme(conUser, line.mcode, line.qty, line.retailer, line.rate, line.qty * line.rate - line.primaryDis, line.Weight, line.qty, line.RETAILERLEVELSCHEMETYPE).result;
                if (scheme != null)
                    schemes.Add(scheme);
            }
            return new FunctionResponse<List<SchemeReturnModel>> { status = "ok", result = schemes };
        }
    }
}
