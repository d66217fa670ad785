using System;

namespace Alvovio.AM.Business.DTO
{
    /// <remarks>ScheduleType</remarks>
    [Serializable]
    public enum ScheduleType
    {
        /// <summary>
        /// Value Zero
        /// </summary>
        RunOnce = 0
    }
}
