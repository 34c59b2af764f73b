/*
 * Saves an uploaded study-material file under the content root and records it in STUDY_MATERIAL
 * through the signed-in user's own connection string. The file is written to disk first and the
 * row is inserted after it, so the FILEPATH that is stored names a file already in place. The
 * method then returns the new row's ID with the stored path and type.
 */
using Dapper;
using ERPServer.Models;
using ImsPosLibraryCore.Models;
using Microsoft.AspNetCore.Hosting;
using System;
using System.Data.SqlClient;
using System.IO;

namespace ERPServer.DataAccess
{
    /// <summary>
    /// Study material: the uploaded file is kept under Uploads/StudyMaterial and its row in STUDY_MATERIAL.
    /// </summary>
    public class StudyMaterialDAL
    {
        private readonly IWebHostEnvironment _env;

        public StudyMaterialDAL(IWebHostEnvironment env)
        {
            _env = env;
        }

        public FunctionResponse StudyMaterialFileUpload(ConnectingUser conUser, StudyMaterial display)
        {
            // A request with no file, or no request at all, ends here before any folder or row is
            // made.
            if (display?.File == null)
                return new FunctionResponse { status = "error", success = false, message = "No file to upload" };
            string folder = Path.Combine(_env.ContentRootPath, "Uploads", "StudyMaterial");
            Directory.CreateDirectory(folder);
            // The path is kept relative to the content root, and the tick count in front keeps two
            // uploads of the same name apart: ticks 123 and "notes.pdf" give
            // Uploads/StudyMaterial/123_notes.pdf.
            display.FilePath = Path.Combine("Uploads", "StudyMaterial", DateTime.Now.Ticks + "_" + Path.GetFileName(display.File.FileName));
            // A type sent by the caller wins; otherwise the extension is used with its dot, such
            // as ".pdf".
            display.FileType = display.FileType ?? Path.GetExtension(display.File.FileName);
            using (var stream = new FileStream(Path.Combine(_env.ContentRootPath, display.FilePath), FileMode.Create))
                display.File.CopyTo(stream);
            using (var con = new SqlConnection(conUser.userConnectionString))
            {
                // SCOPE_IDENTITY gives the ID made by this INSERT; a missing NAME is stored as the
                // file's own name.
                int id = con.ExecuteScalar<int>("INSERT INTO [dbo].[STUDY_MATERIAL] ([NAME], [FILEPATH], [FILETYPE], [CREATEDBY]) VALUES (@NAME, @FilePath, @FileType, @user); SELECT SCOPE_IDENTITY()",
                    new { NAME = display.NAME ?? display.File.FileName, display.FilePath, display.FileType, conUser.user });
                return new FunctionResponse { status = "ok", success = true, result = new { ID = id, display.NAME, display.FilePath, display.FileType }, message = "File uploaded" };
            }
        }
    }
}
