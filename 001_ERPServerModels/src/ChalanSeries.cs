/*
 * Three string properties, VName, Series and VType, all null until assigned.
 */
namespace ERPServer.Models
{
    public class ChalanSeries
    {
        public string VName { get; set; }
        public string Series { get; set; }
        public string VType { get; set; }


    }
}
