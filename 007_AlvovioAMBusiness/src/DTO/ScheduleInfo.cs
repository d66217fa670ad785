/*
 * Holds a schedule time, an expiry time and a schedule type, marked Serializable only.
 */
using System;

namespace Alvovio.AM.Business.DTO
{
    [Serializable]
    public class ScheduleInfo
    {
        public DateTime ScheduleTime { get; set; }

        public DateTime ExpireTime { get; set; }

        public ScheduleType Type { get; set; }
    }
}
