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
            return (Data(body).GetValue(name, StringComparison.OrdinalIgnoreCase) as JValue)?.Value;
        }

        /// <summary>The field as text.</summary>
        public static string Value(object body, string name)
        {
            return (string)Data(body).GetValue(name, StringComparison.OrdinalIgnoreCase);
        }

        private static JObject Data(object body)
        {
            JObject json = body == null ? new JObject() : JObject.FromObject(body);
            return json["data"] as JObject ?? json;
        }

        public static FunctionResponse Found(object record, string name)
        {
            return record == null
                ? new FunctionResponse { status = "error", result = name + " not found" }
                : new FunctionResponse { status = "ok", result = record };
        }
    }
}
