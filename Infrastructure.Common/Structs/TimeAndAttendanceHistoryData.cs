using System;

namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// One clock-in as listed on the main window, with the employee's name.
    /// </summary>
    public struct TimeAndAttendanceHistoryData
    {
        public int TimeAndAttendanceID { get; set; }
        public string UserName { get; set; }
        public DateTime DateClockIn { get; set; }
        public DateTime DateClockOut { get; set; }
    }
}
