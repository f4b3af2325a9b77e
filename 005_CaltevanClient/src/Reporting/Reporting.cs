/*
 * Plain data classes with public fields carry report filters and results. CustomFieldFilter is
 * passed into IReporting calls as an argument. The other classes come back inside their
 * FallibleResponse results.
 */
using Caltevan.API;

namespace Caltevan.Client.Reporting
{
    public class CustomFieldFilter
    {
        /// <summary>
        /// These field names are lowercase, unlike the fields of the other classes here.
        /// </summary>
        public long customFieldId;
        public string filter;
    }

    public class CustomFieldValue
    {
        public long CustomFieldId;
        public string CustomFieldName;
        public string Value;
    }

    public class GridRow
    {
        public string Name;
        /// <summary>
        /// Hours are doubles, while PieSlice and TimeSegment hold whole-number longs. Total is a
        /// separate field that nothing here computes from Hours.
        /// </summary>
        public double[] Hours;
        public double Total;
    }

    public class GridTable
    {
        public string[] Headers;
        public GridRow[] Rows;
        /// <summary>
        /// Footer reuses the GridRow shape, so it carries a Name, per-column Hours and a Total like
        /// any row.
        /// </summary>
        public GridRow Footer;
    }

    public class PieSlice
    {
        public string Name;
        public long Seconds;
    }

    public class TimeSegment
    {
        public long Id;
        /// <summary>
        /// Start and End are strings rather than date types, so any parsing falls to the caller.
        /// </summary>
        public string Start;
        public string End;
        public long Duration;
        public string Notes;
        public long TaskId;
        public string TaskName;
        public CustomFieldValue[] TaskCustomValues;
        public long UserId;
        public string UserName;
    }

    public class TimesheetLine
    {
        public string Name;
        public CustomFieldValue[] CustomFieldValues;
        /// <summary>
        /// DailyHours has no fixed length here, and nothing ties it to the startDate passed to
        /// Timesheet.
        /// </summary>
        public double[] DailyHours;
    }

    public class UserSync
    {
        public string Activity;
        public string Instant;
        public string User;
        public long UserId;
    }
}
