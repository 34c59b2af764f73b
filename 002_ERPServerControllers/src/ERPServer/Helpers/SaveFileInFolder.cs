/*
 * Declares an empty helper class with only a parameterless constructor.
 */
using System.Text.Encodings.Web;
using System.Text.Unicode;

namespace ERPServer.Helpers
{
    public class SaveFileInFolder
    {
        public SaveFileInFolder()
        {
        }
    }
}
