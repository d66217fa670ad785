/*
 * Serializable log record with a user Guid, IP address, creation time, category, event text and
 * comments. Arrays of it come from the storage service's log queries and MainPageInfo.
 */
using System;

namespace RAMServices.Definitions
{
    [Serializable()]
    public struct LogType
    {
        public Guid LogGUID;
        public DateTime CreatedDate; 
        public string Category;
        public string LogEvent;     
        public string IPAddress; 
        public Guid UserGUID;
        public string Comments;
    }
}
