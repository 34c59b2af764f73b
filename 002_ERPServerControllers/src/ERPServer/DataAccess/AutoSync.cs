using System.Threading.Tasks;

namespace ERPServer.DataAccess
{
    /// <summary>
    /// The sync that api/AutoSyncService runs. No file says what it syncs, and it is given no user
    /// or database, so a run has nothing to do and completes.
    /// </summary>
    public class AutoSync
    {
        public Task RunSync()
        {
            return Task.CompletedTask;
        }
    }
}
