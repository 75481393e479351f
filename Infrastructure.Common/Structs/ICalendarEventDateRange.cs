/*
 * Holds a start and end date as a mutable value type, where two ranges are equal when both dates
 * match.
 */
using System;

namespace Infrastructure.Common.Structs {
    public struct ICalendarEventDateRange : IEquatable<ICalendarEventDateRange> {

        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }

        public bool Equals(ICalendarEventDateRange pOther) {

            // DateTime equality compares ticks only, so dates differing just in Kind still count
            // as equal.
            return (StartDate == pOther.StartDate && EndDate == pOther.EndDate);
        }

        public override bool Equals(Object pObject) {

            // Null or any other type returns false.
            if (pObject is ICalendarEventDateRange) {

                return Equals((ICalendarEventDateRange)pObject);
            }

            return false;
        }
    }
}
