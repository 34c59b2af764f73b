/*
 * Registers active report jobs stored in the master database as Hangfire recurring jobs.
 * LoadAndScheduleReportJobsAsync gets the connecting user from the current HTTP request, creates
 * the ScheduledReportJobs table if it is absent, reads the active rows and registers each one. On
 * each cron tick, Hangfire calls ExecuteJob, which wraps the job's name and parameters in a
 * reportCheck and passes it to the report library service.
 */
using ERPServer.DataAccess;
using Hangfire;
using Newtonsoft.Json;
using System.Data;
using Dapper;
using ImsPosLibraryCore.Models;
using Microsoft.AspNetCore.Mvc;
using ERPServer.Options;
using ReportLibrary.Interface;
using WebReport;
using System.Transactions;
using System.Data.SqlClient;

/// <summary>
/// Dapper fills this from ScheduledReportJobs rows. The IsActive, LastRunDatetime and
/// CreatedDatetime columns have no property here, so they are not read.
/// </summary>
public class ScheduledJob
{
    public int Id { get; set; }
    public string JobName { get; set; }
    public string JobType { get; set; }
    public string CronExpression { get; set; }
    public string Parameters { get; set; }
}
namespace ReportLibrary
{
    public class ReportJobSchedulerService : Controller
    {
        private IConnectionDbInfo _dbcon;
        private readonly ReportLibrary.Interface.IReportLibraryService _reportlibraryService;
        private AppState _appState { get; }
        public ReportJobSchedulerService(IConnectionDbInfo con, AppState appState, IReportLibraryService reportLibraryService)
        {
            _appState = appState;
            _dbcon = con;
            _reportlibraryService = reportLibraryService;
        }
        public async Task LoadAndScheduleReportJobsAsync()
        {
            // This reads the controller's Request, so the method only works while an HTTP request
            // is being handled.
            var connectingUser = _appState.InitialConnectionForHangFire(Request);
            //create table onetime if not already created
            string connectionString = connectingUser.MasterDBConnectionString;

            using (IDbConnection db = new SqlConnection(connectionString))
            {
                db.Open();
                var table = @"
IF NOT EXISTS (
    SELECT 1 
    FROM INFORMATION_SCHEMA.TABLES 
    WHERE TABLE_NAME = 'ScheduledReportJobs'
)
BEGIN
    CREATE TABLE ScheduledReportJobs (
        id INT PRIMARY KEY IDENTITY(1,1),         
        JobName VARCHAR(255) NOT NULL,             
        JobType VARCHAR(100) NOT NULL,             
        CronExpression VARCHAR(255) NOT NULL,      
        Parameters VARCHAR(MAX),                           
        IsActive TINYINT DEFAULT 1,             
        LastRunDatetime DATETIME,                  
        CreatedDatetime DATETIME
    );
END";

                // This runs before the select, so the query has a table to read even on the very
                // first start.
                await db.ExecuteAsync(table);

                //Schedule Jobs
                var sql = "select * from ScheduledReportJobs WHERE IsActive = 1";
                var jobs = await db.QueryAsync<ScheduledJob>(sql);
                foreach (var job in jobs)
                {
                    // JobName is the Hangfire recurring-job id, so a repeated name replaces the
                    // earlier registration. Rows that are later deactivated are not removed from
                    // Hangfire by this loop. Hangfire stores the call's arguments with the job, so
                    // each run uses the values captured now.
                    RecurringJob.AddOrUpdate(job.JobName, () => ExecuteJob(connectingUser, job.JobName, job.Parameters), job.CronExpression);
                }
            }


        }
        /// <summary>
        /// Hangfire calls this on each run with the arguments it stored when the job was scheduled.
        /// </summary>
        public void ExecuteJob(ConnectingUser con, string jobName, string parameters)
        {
            var check = new reportCheck()
            {
                reportparam = parameters,
                reportname = jobName
            };
            _reportlibraryService.downloadAllReportInExcelFormat(con, check);
        }

    }
}
