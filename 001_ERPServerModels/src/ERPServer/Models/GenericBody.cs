using ImsPosLibraryCore.Models;

namespace ERPServer.Models
{
    /// <summary>
    /// A request body { mode, data }, as FunctionRequest&lt;T&gt;, so the shared save helpers take it.
    /// </summary>
    public class GenericBody<T> : FunctionRequest<T>
    {
    }
}
