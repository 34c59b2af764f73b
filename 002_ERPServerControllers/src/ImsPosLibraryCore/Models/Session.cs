using System;

namespace ImsPosLibraryCore.Models
{
    /// <summary>
    /// The id of this run of the program, written with each activity log entry.
    /// </summary>
    public static class Session
    {
        public static string SessionId { get; } = Guid.NewGuid().ToString();
    }
}
