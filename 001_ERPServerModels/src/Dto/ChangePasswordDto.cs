/*
 * Carries a username with its current password and the requested new one.
 */
namespace ERPServer.Models.Dto
{
    public class ChangePasswordDto
    {
        public string username { get; set; }
        public string password { get; set; }
        public string newPassword { get; set; }
    }
}
