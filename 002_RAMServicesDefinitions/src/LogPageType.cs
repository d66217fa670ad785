/*
 * Carries one page of log entries with paging counts and a success flag and description.
 */
using System;

namespace RAMServices.Definitions
{
    [Serializable()]
    public struct LogPageType
    {
        /// <summary>
        /// this() zeroes the paging fields first; Logs starts empty, though default(LogPageType)
        /// leaves it null.
        /// </summary>
        public LogPageType(bool IsSuccessful, string Description) : this()
        {
            this.IsSuccessful = IsSuccessful;
            this.Description = Description;
            this.Logs = new LogType[] { };
        }

        public bool IsSuccessful;

        public string Description;

        public int CurrentPage;

        public int RowsPerPage;

        public int TotalPages;

        public int TotalRows;

        public float Percent;

        public LogType[] Logs;
    }
}
