namespace ERPServer.Models
{
    /// <summary>
    /// A load-sheet vehicle with its driver and transporter (table VEHICLEINFO, key VehicleNumber
    /// and DriverLicenseNumber).
    /// </summary>
    public class VehicleInfo
    {
        public string VehicleNumber { get; set; }
        public string DriverName { get; set; }
        public string DriverLicenseNumber { get; set; }
        public string Transporter { get; set; }
    }
}
