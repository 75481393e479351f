/*
 * One clock-in record per employee; a DateClockOut still equal to SqlDateTime.MinValue marks the
 * record open, so Capture clocks that employee out.
 */
using System;
using System.Data.SqlTypes;

namespace Infrastructure.Common.Models
{
    public class TimeAndAttendanceModel
    {
        public int TimeAndAttendanceID { get; set; }

        public int UserID { get; set; }

        public DateTime DateClockIn { get; set; }

        /// <summary>
        /// SqlDateTime.MinValue until the employee clocks out.
        /// </summary>
        public DateTime DateClockOut { get; set; } = SqlDateTime.MinValue.Value;
    }
}
