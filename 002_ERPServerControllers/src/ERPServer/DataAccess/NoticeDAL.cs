/*
 * Stores events, notices and notice groups and lists groups, each method passing its SQL work to
 * Run, which builds a connection from the caller's connection string and wraps the work's value or
 * an exception's message in a FunctionResponse. saveNotice copies any uploaded file below the
 * content root before inserting the notice with the file's relative path. The host environment is
 * the only state kept.
 */
using Dapper;
using ERPServer.Models;
using ImsPosLibraryCore.Models;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using System;
using System.Data.SqlClient;
using System.IO;

namespace ERPServer.DataAccess
{
    /// <summary>
    /// Events (table EVENT), notices (NOTICE, with a file kept under Uploads/Notice) and their
    /// groups (NOTICE_GROUP). Answers carry success, and message when they fail.
    /// </summary>
    public class NoticeDAL
    {
        private readonly IWebHostEnvironment _env;

        public NoticeDAL(IWebHostEnvironment env)
        {
            _env = env;
        }

        /// <summary>
        /// The connection is not opened here; Dapper opens and closes it around each call. Any
        /// exception from work, file errors included, comes back as status "error" with success
        /// false and the exception's message.
        /// </summary>
        private static FunctionResponse Run(ConnectingUser conUser, Func<SqlConnection, object> work)
        {
            try
            {
                using (var con = new SqlConnection(conUser.userConnectionString))
                    return new FunctionResponse { status = "ok", success = true, result = work(con) };
            }
            catch (Exception ex)
            {
                return new FunctionResponse { status = "error", success = false, message = ex.Message };
            }
        }

        public FunctionResponse saveEvent(ConnectingUser conUser, NoticeModel noticeModel)
        {
            // The INSERT and SELECT SCOPE_IDENTITY() run as one batch, so result is the new row's
            // identity, converted to int.
            return Run(conUser, con => con.ExecuteScalar<int>("INSERT INTO [dbo].[EVENT] ([TITLE], [DESCRIPTION], [GROUPNAME], [EVENTDATE], [CREATEDBY]) VALUES (@TITLE, @DESCRIPTION, @GROUPNAME, @EVENTDATE, @user); SELECT SCOPE_IDENTITY()",
                new { noticeModel.TITLE, noticeModel.DESCRIPTION, noticeModel.GROUPNAME, noticeModel.EVENTDATE, conUser.user }));
        }

        public FunctionResponse saveNotice(ConnectingUser conUser, NoticeModel noticeModel, IFormFile file)
        {
            return Run(conUser, con =>
            {
                string filePath = null;
                if (file != null)
                {
                    string folder = Path.Combine(_env.ContentRootPath, "Uploads", "Notice");
                    Directory.CreateDirectory(folder);
                    // The stored path is relative and made unique by the tick count. A file named
                    // report.pdf saved at tick count 123 becomes Uploads/Notice/123_report.pdf,
                    // with the platform's separator, and is written under ContentRootPath.
                    // GetFileName drops any directory part the client sent.
                    filePath = Path.Combine("Uploads", "Notice", DateTime.Now.Ticks + "_" + Path.GetFileName(file.FileName));
                    using (var stream = new FileStream(Path.Combine(_env.ContentRootPath, filePath), FileMode.Create))
                        file.CopyTo(stream);
                }
                return con.ExecuteScalar<int>("INSERT INTO [dbo].[NOTICE] ([TITLE], [DESCRIPTION], [GROUPNAME], [EVENTDATE], [FILEPATH], [CREATEDBY]) VALUES (@TITLE, @DESCRIPTION, @GROUPNAME, @EVENTDATE, @filePath, @user); SELECT SCOPE_IDENTITY()",
                    new { noticeModel.TITLE, noticeModel.DESCRIPTION, noticeModel.GROUPNAME, noticeModel.EVENTDATE, filePath, conUser.user });
            });
        }

        public FunctionResponse getEventGroups(ConnectingUser conUser)
        {
            // Groups come from the EVENT rows themselves, not from NOTICE_GROUP, each with its
            // event count; rows with no GROUPNAME form one group of their own.
            return Run(conUser, con => con.Query("SELECT [GROUPNAME], COUNT(*) AS [EVENTS] FROM [dbo].[EVENT] GROUP BY [GROUPNAME] ORDER BY [GROUPNAME]"));
        }

        public FunctionResponse saveGroup(ConnectingUser conUser, NoticeModel noticeModel)
        {
            return Run(conUser, con => con.ExecuteScalar<int>("INSERT INTO [dbo].[NOTICE_GROUP] ([GROUPNAME], [DESCRIPTION]) VALUES (@GROUPNAME, @DESCRIPTION); SELECT SCOPE_IDENTITY()",
                new { noticeModel.GROUPNAME, noticeModel.DESCRIPTION }));
        }

        public FunctionResponse getNoticeGroups(ConnectingUser conUser)
        {
            return Run(conUser, con => con.Query("SELECT [ID], [GROUPNAME], [DESCRIPTION] FROM [dbo].[NOTICE_GROUP] ORDER BY [GROUPNAME]"));
        }
    }
}
