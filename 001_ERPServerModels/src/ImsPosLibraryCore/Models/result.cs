using System;

namespace ImsPosLibraryCore.Models
{
    /// <summary>
    /// The rows of a report procedure run over a date range (api/reportspcall), with the range.
    /// </summary>
    public class result
    {
        public object res { get; set; }
        public DateTime from { get; set; }
        public DateTime to { get; set; }
    }
}
