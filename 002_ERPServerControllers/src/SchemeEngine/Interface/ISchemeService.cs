using System.Collections.Generic;
using ImsPosLibraryCore.Models;

namespace SchemeEngine.Interface
{
    /// <summary>
    /// Finds the schemes that the lines of a request fit.
    /// </summary>
    public interface ISchemeService
    {
        FunctionResponse<List<SchemeReturnModel>> GetSchemeDetails(ConnectingUser conUser, FunctionRequest<List<SchemeRequest>> req);
    }
}
