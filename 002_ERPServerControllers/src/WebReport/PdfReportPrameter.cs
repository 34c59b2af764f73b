/*
 * Carry a report file name together with one parameter set, or with a list of sets for multiple
 * runs.
 */
using System.Collections.Generic;

namespace WebReport
{
    public class PdfReportParameter
    {
        public string filename { get; set; }
        public IDictionary<string,object> Parameter { get; set; }
    }

    public class PdfReportMultiParameter
    {
        public string filename { get; set; }
        public List<IDictionary<string,object>> Parameters { get; set; }
        public bool IsSameDataQuery { get; set; }
    }
}
