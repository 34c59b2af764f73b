/*
 * Binds one catalog entry that can carry an uploaded image as IFormFile, alongside a stored
 * image_path and a string image_byte. The added and updated dates are kept as strings, and mode is
 * a plain string.
 */
using Microsoft.AspNetCore.Http;

namespace ERPServer.Models.Dto
{
    public class CatalogMaster
    {
        public string mode { get; set; }
        public int id { get; set; }
        public string brand_code { get; set; }
        public IFormFile image { get; set; }
        public string image_path { get; set; }
        public string added_date { get; set; }
        public string added_by { get; set; }
        public string updated_date { get; set; }
        public string updated_by { get; set; }
        public string image_byte { get; set; }
        public string brand_description { get; set; }
    }

}
