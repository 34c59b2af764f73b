/*
 * Four plain string fields, VName, Series, VType and Mode, with no logic.
 */
namespace ERPServer.Models.Dto
{
    public class ChalanSeriesDTO
    {
        public string VName { get; set; }
        public string Series { get; set; }
        public string VType { get; set; }
        public string Mode { get; set; }
    }
}
