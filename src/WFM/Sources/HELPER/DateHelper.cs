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
        /// Each null part falls back to the same part of the current UTC time, read separately for
        /// each part, so the parts can span a tick boundary. The kind defaults to Utc. An invalid
        /// mix such as month 2 with day 30 throws from the DateTime constructor.
        /// </summary>
        public static DateTime Create(int?year,int?month, int?day, int?hour, int?minute, int?second, int?millisecond, DateTimeKind?kind)
        {


            return
                new DateTime(year ?? DateTime.UtcNow.Year, month ?? DateTime.UtcNow.Month,  day ?? DateTime.UtcNow.Day,  hour ?? DateTime.UtcNow.Hour,  minute ?? DateTime.UtcNow.Minute,  second ?? DateTime.UtcNow.Second,  millisecond ?? DateTime.UtcNow.Millisecond,   kind ?? DateTimeKind.Utc);
        }
    }
}
