using ImsPosLibraryCore.Models;
using Newtonsoft.Json.Linq;
using System;

namespace ERPServer.DataAccess
{
    /// <summary>
    /// What the reads that take an untyped body share: a field of { data: { ... } } or of the bare
    /// { ... }, by name in any case; and the answer for a record, "not found" when there is none.
    /// </summary>
    internal static class RequestBody
    {
        public static object Field(object body, string name)
        {
            JObject json = body == null ? new JObject() : JObject.FromObject(body);
            var data = json["data"] as JObject ?? json;
            return (data.GetValue(name, StringComparison.OrdinalIgnoreCase) as JValue)?.Value;
        }

        public static FunctionResponse Found(object record, string name)
        {
            return record == null
                ? new FunctionResponse { status = "error", result = name + " not found" }
                : new FunctionResponse { status = "ok", result = record };
        }
    }
}
