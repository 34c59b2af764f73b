using Microsoft.AspNetCore.Http;

namespace Application.Service.FileService
{
    /// <summary>
    /// Stores uploaded files (FileService).
    /// </summary>
    public interface IFileService
    {
        string Save(IFormFile file);
        string getRelativePath(string dirPath, string filePath);
    }
}
