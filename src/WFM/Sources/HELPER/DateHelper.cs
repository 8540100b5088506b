using System;



namespace WFM.Sources.HELPER
{
    
    /// <summary>
    /// Helpers that bring dates to UTC or build them with defaults taken from the current UTC time.
    /// </summary>
    public static class DateHelper
    {
        /// <summary>
        /// Unspecified kind is relabelled as UTC without shifting the clock value; only Local
        /// values are converted.
        /// </summary>
        public static DateTime ToUtc(DateTime value)
        {
            return value.Kind switch
            {
                DateTimeKind.Utc => value,
                DateTimeKind.Local => value.ToUniversalTime(),
                _ => DateTime.SpecifyKind(value, DateTimeKind.Utc)
            };
        }
        
        /// <summary>
        /// Each null part falls back to the same part of the current UTC time, read once for all
        /// parts. The kind defaults to Utc. An invalid mix such as month 2 with day 30 throws from
        /// the DateTime constructor.
        /// </summary>
        public static DateTime Create(int?year,int?month, int?day, int?hour, int?minute, int?second, int?millisecond, DateTimeKind?kind)
        {

            var now = DateTime.UtcNow;
            return
                new DateTime(year ?? now.Year, month ?? now.Month,  day ?? now.Day,  hour ?? now.Hour,  minute ?? now.Minute,  second ?? now.Second,  millisecond ?? now.Millisecond,   kind ?? DateTimeKind.Utc);
        }
    }
}
