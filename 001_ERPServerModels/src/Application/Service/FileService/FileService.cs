/*
 * Writes uploaded files under the content root and hands back a forward-slash path with one
 * leading slash; this path is used later to find the file again. Both Save overloads build the
 * target folder and copy the upload through CopyStream, and the second overload gets its folder
 * from CheckOrCreateDirectory. Delete and getRelativePath turn a stored path back into a file
 * under a folder. Each first passes the result through IsWithin, and anything resolving outside
 * that folder is ignored. The only state shared by all methods is the hosting environment's
 * ContentRootPath.
 */
using System;
using System.IO;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Hosting;
using System.Runtime.CompilerServices;

namespace Application.Service.FileService
{
    public class FileService : IFileService
    {
        private readonly IHostingEnvironment _environment;

        public FileService(IHostingEnvironment environment)
        {
            _environment = environment;
        }

        /// <summary>
        /// Opens destPath with FileMode.Create, so an existing file there is overwritten and a
        /// missing one is made. It then copies from the stream's current position to its end. The
        /// using block closes the file even when CopyTo throws, and the source stream is left to
        /// the caller.
        /// </summary>
        public void CopyStream(Stream stream, string destPath)
        {
            using (var fileStream = new FileStream(destPath, FileMode.Create, FileAccess.Write))
            {
                stream.CopyTo(fileStream);
            }
        }

        /// <summary>
        /// Stores an upload under ContentRootPath/Uploads and returns its web-style path. Example:
        /// client name "a.png" gives "Uploads/a.png" (or "Uploads\a.png" on Windows), turned into
        /// "/Uploads/a.png". A null file or a zero-length file returns an empty string, and copy
        /// errors are rethrown to the caller.
        /// </summary>
        public string Save(IFormFile file)
        {
            IFormFile fileToUpload = file;
            if (fileToUpload == null)
            {
                return "";
            }

            //Check Directory
            var filepath = Path.Combine(_environment.ContentRootPath, "Uploads");
            // The folder is created before the length check, so even an empty upload leaves
            // Uploads in place.
            if (!Directory.Exists(filepath))
            {
                Directory.CreateDirectory(filepath);
            }

            // GetFileName keeps only the last segment of the client-supplied name, so "x/y/a.png"
            // is written as "a.png" inside Uploads, and two uploads with the same name overwrite
            // each other.
            var fileName = Path.GetFileName(fileToUpload.FileName);
            //APP-Directory: app-directory/uploads/fileName.FileExtesnion
            var ApppPath = Path.Combine(filepath, fileName);


            //DB- StoredPath= /uploads/fileName.FileExtesnion
            var dbPath = Path.Combine("Uploads", fileName); //you can add this path to a list and then return all dbPaths to the client if require
                                                                         //windowsaddress candidatecv\1231238678167276.png or candidatecv/1231238678167276.png
                                                                         //convert to candidatecv/1231238678167276.png using below code replace(\,/)
                                                                         // or
                                                                         //windowsaddress pensioncontribution\1231238678167276.png or pensioncontribution/1231238678167276.png
                                                                         //convert to pensioncontribution/1231238678167276.png using below code replace(\,/)

            dbPath = dbPath.Replace("\\", "/").Replace("\\", "/");
            // Guarantees one leading slash; a path already starting with "/" is kept as it is.
            if (!dbPath.StartsWith("/"))
            {
                dbPath = "/" + dbPath;
            }


            if (fileToUpload != null && fileToUpload.Length > 0)
            {
                try
                {
                    // CopyStream runs before dbPath is returned, so a returned path refers to a
                    // file that has been written.
                    this.CopyStream(stream: fileToUpload.OpenReadStream(), destPath: ApppPath);

                    return dbPath;
                }
                catch (Exception ex)
                {

                    throw ex;
                }

            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// Joins path onto ContentRootPath, creates the folder when absent and returns the full
        /// folder path. A rooted path makes Path.Combine return it unchanged, so "/data/x" is used
        /// as given rather than placed under the content root.
        /// </summary>
        public string CheckOrCreateDirectory(string path)
        {
            //Check Directory
            var directory_path = Path.Combine(_environment.ContentRootPath, path);
            if (!Directory.Exists(directory_path))
            {
                Directory.CreateDirectory(directory_path);
            }
            return directory_path;
        }

        /// <summary>
        /// Works like the single-argument Save but under the dirPath folder. CheckOrCreateDirectory
        /// creates that folder before the null check, so a null file still leaves the folder
        /// behind. Example: dirPath "docs" with name "a.png" returns "/docs/a.png".
        /// </summary>
        public string Save(string dirPath, IFormFile file)
        {
            //Check or Create Directory
            var filepath = CheckOrCreateDirectory(dirPath);
            IFormFile fileToUpload = file;
            if (fileToUpload == null)
            {
                return "";
            }
            var fileName = Path.GetFileName(fileToUpload.FileName);
            //Directory to Save : app-directory/uploads/fileName.FileExtesnion
            var AppPath = Path.Combine(filepath, fileName);

            //StoredPath= uploads/fileName.FileExtesnion
            var dbPath = Path.Combine(dirPath, fileName); //you can add this path to a list and then return all dbPaths to the client if require
                                                                       //windowsaddress candidatecv\1231238678167276.png or candidatecv/1231238678167276.png
                                                                       //convert to candidatecv/1231238678167276.png using below code replace(\,/)
                                                                       // or
                                                                       //windowsaddress pensioncontribution\1231238678167276.png or pensioncontribution/1231238678167276.png
                                                                       //convert to pensioncontribution/1231238678167276.png using below code replace(\,/)

            dbPath = dbPath.Replace("\\", "/").Replace("\\", "/");
            if (!dbPath.StartsWith("/"))
            {
                dbPath = "/" + dbPath;
            }


            if (fileToUpload != null && fileToUpload.Length > 0)
            {
                try
                {
                    this.CopyStream(stream: fileToUpload.OpenReadStream(), destPath: AppPath);

                    return dbPath;
                }
                catch (Exception ex)
                {

                    throw ex;
                }
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// Removes a stored file under dirPath, or under ContentRootPath when dirPath is exactly
        /// empty. A null dirPath is not replaced by the default; it reaches Path.Combine, which
        /// throws ArgumentNullException. Nothing happens when the file is missing or resolves
        /// outside the folder.
        /// </summary>
        public void Delete(string dirPath, string filePath)
        {
            if (filePath == null)
            {
                return;
            }

            var directory_path = dirPath == string.Empty ? _environment.ContentRootPath : dirPath;

            // When directory_path is already the absolute ContentRootPath, Path.Combine inside
            // CheckOrCreateDirectory returns it unchanged, so the folder name is not doubled.
            var directory_ = CheckOrCreateDirectory(directory_path);

            // filePath is taken under the folder, with or without its leading slash, as the paths
            // from Save have it.
            var destination = Path.Combine(directory_, filePath.TrimStart('/', '\\'));

            // IsWithin runs before the existence check, so "../x" under "/app" resolves to "/x",
            // fails the prefix test and is never deleted.
            if (IsWithin(directory_, destination) && System.IO.File.Exists(destination))
            {
                System.IO.File.Delete(destination);
            }
        }

        /// <summary>
        /// Normalises both paths with GetFullPath and checks that path starts with the base plus
        /// one trailing separator; the added separator stops "/app" from matching "/app2/f". The
        /// comparison ignores case, and the base folder itself does not count as inside.
        /// </summary>
        private static bool IsWithin(string baseDir, string path)
        {
            var root = Path.GetFullPath(baseDir).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Resolves filePath the same way Delete does and returns the combined path when the file
        /// exists inside the folder, or an empty string otherwise. A null or empty dirPath falls
        /// back to ContentRootPath. The result is the Path.Combine output, not the GetFullPath
        /// form, so segments such as ".." stay in it.
        /// </summary>
        public string getRelativePath(string dirPath, string filePath)
        {
            if (filePath == null)
            {
                return string.Empty;
            }

            var directory_path = string.IsNullOrEmpty(dirPath) ? _environment.ContentRootPath : dirPath;

            var directory_ = CheckOrCreateDirectory(directory_path);

            var destination = Path.Combine(directory_, filePath.TrimStart('/', '\\'));

            if (IsWithin(directory_, destination) && System.IO.File.Exists(destination))
            {
                return destination;
            }

            return string.Empty;
        }
    }
}
