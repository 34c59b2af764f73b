/*
 * Backs up and restores the database named as Initial Catalog in a user's connection string, using
 * one .bak file whose path is fixed when the object is built. Both commands go through Run, which
 * turns any exception into an error response carrying its message.
 */
using System;
using System.Data.SqlClient;
using System.IO;
using Dapper;
using ImsPosLibraryCore.Models;

namespace ERPServer.DataAccess.DBContext
{
    /// <summary>
    /// Backs the signed-in user's company database up to a file beside the others
    /// (BACKUP DATABASE) and restores it from that file (RESTORE DATABASE).
    /// </summary>
    public class BackupRestore
    {
        private readonly string _database;
        private readonly string _file;

        public BackupRestore(ConnectingUser user)
        {
            _database = new SqlConnectionStringBuilder(user.userConnectionString).InitialCatalog;
            // The path is this process's temp folder plus the database name and .bak; for example,
            // Initial Catalog Sales gives Sales.bak.
            _file = Path.Combine(Path.GetTempPath(), _database + ".bak");
        }

        public FunctionResponse Backup(ConnectingUser user)
        {
            // WITH INIT overwrites any backup sets already in the file, so the file holds only the
            // latest backup.
            return Run(user, "BACKUP DATABASE [" + _database + "] TO DISK = @file WITH INIT", "Backup saved in " + _file);
        }

        public FunctionResponse Restore(ConnectingUser user)
        {
            if (!File.Exists(_file))
                return new FunctionResponse { status = "error", result = "No backup of " + _database };
            // WITH REPLACE lets the restore overwrite the existing database of the same name.
            return Run(user, "RESTORE DATABASE [" + _database + "] FROM DISK = @file WITH REPLACE", _database + " restored");
        }

        private FunctionResponse Run(ConnectingUser user, string sql, string done)
        {
            try
            {
                using (var con = new SqlConnection(user.userConnectionString))
                {
                    con.Execute(sql, new { file = _file });
                    return new FunctionResponse { status = "ok", result = done };
                }
            }
            catch (Exception ex)
            {
                return new FunctionResponse { status = "error", result = ex.Message };
            }
        }
    }
}
