using System;

namespace ImsPosLibraryCore.Models
{
    /// <summary>
    /// The answer of a data-access call: status is "ok" or "error", result holds the data or the
    /// error message.
    /// </summary>
    public class FunctionResponse
    {
        public string status { get; set; }
        public dynamic result { get; set; }
        public dynamic result2 { get; set; }
        public dynamic result3 { get; set; }
        public string message { get; set; }
        public bool success { get; set; }
        public string RefNo { get; set; }
        public string savedvchrno { get; set; }
        public Exception Ex { get; set; }
    }

    /// <summary>
    /// A typed answer: status is "ok" or "error", result and result2 hold the data.
    /// </summary>
    public class FunctionResponse<T>
    {
        public string status { get; set; }
        public T result { get; set; }
        public T result2 { get; set; }
    }

    /// <summary>
    /// A request body: the record in data and what to do with it in mode ("add", "edit", ...).
    /// </summary>
    public class FunctionRequest<T>
    {
        public string mode { get; set; }
        public T data { get; set; }
    }
}
