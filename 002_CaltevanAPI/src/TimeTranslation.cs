using System;

namespace Caltevan.API
{
	/// <summary>
	/// Utility functions to convert between commonly used date/time/timespan formats to those used by Caltevan.API.
	/// </summary>
	public class TimeTranslation
	{
		/// <summary>
		/// Deserializes an ISO 8601 Date/Time string into a DateTime object
		/// </summary>
		/// <param name="dateTimeString">The Date/Time string</param>
		/// <returns>The deserialized Date/Time object. Could be null if deserialization failed.</returns>
		public static DateTime? GetDateTime(string dateTimeString)
			=> DateTime.TryParseExact(dateTimeString,
				@"yyyy'-'MM'-'dd'T'HH':'mm':'ss'Z'",
				null, System.Globalization.DateTimeStyles.AssumeUniversal, out DateTime dateTime)
					? dateTime.ToLocalTime()
					: (DateTime?)null;

		/// <summary>
		/// Serializes a Date/Time object into an ISO 8601 Date/Time string.
		/// </summary>
		/// <param name="dateTime">The Date/Time object</param>
		/// <returns>The serialized string.</returns>
		public static string GetDateTimeString(DateTime dateTime)
			=> dateTime.ToUniversalTime().ToString(@"yyyy'-'MM'-'dd'T'HH':'mm':'ss'Z'");

		/// <summary>
		/// Serializes a null-able Date/Time object into an ISO 8601 Date/Time string.
		/// </summary>
		/// <param name="dateTime">The null-able Date/Time object</param>
		/// <returns>A null-able string. Could be null if original Date/Time object was null.</returns>
		public static string GetDateTimeString(DateTime? dateTime)
			=> dateTime is DateTime _dateTime
				? _dateTime.ToUniversalTime().ToString(@"yyyy'-'MM'-'dd'T'HH':'mm':'ss'Z'")
				: null;

		/// <summary>
		/// Deserializes an integer containing a time-span (in seconds) into a TimeSpan object.
		/// </summary>
		/// <param name="timeSpanLong">The integer containing a time-span.</param>
		/// <returns>The deserialized TimeSpan object.</returns>
		public static TimeSpan GetTimeSpan(long timeSpanLong) => TimeSpan.FromSeconds(timeSpanLong);

		/// <summary>
		/// Deserializes a null-able integer containing a time-span (in seconds) into a null-able TimeSpan object.
		/// </summary>
		/// <param name="timeSpanLong">The null-able integer containing a time-span.</param>
		/// <returns>The deserialized null-able TimeSpan object. Could be null if the integer was null.</returns>
		public static TimeSpan? GetTimeSpan(long? timeSpanLong) => timeSpanLong == null ? (TimeSpan?)null : TimeSpan.FromSeconds((long)timeSpanLong);

		/// <summary>
		/// Serializes a TimeSpan into an integer of the time-span's seconds.
		/// </summary>
		/// <param name="timeSpan">The TimeSpan object.</param>
		/// <returns>The serialized time-span in seconds as an integer.</returns>
		public static long GetTimeSpanLong(TimeSpan timeSpan) => (long)timeSpan.TotalSeconds;

		/// <summary>
		/// Serializes a TimeSpan into an integer of the time-span's seconds.
		/// </summary>
		/// <param name="timeSpan">The null-able TimeSpan object.</param>
		/// <returns>The serialized null-able time-span in seconds as an integer. Could be null if the time-span was null.</returns>
		public static long? GetTimeSpanLong(TimeSpan? timeSpan) => timeSpan == null ? (long?)null : (long)timeSpan?.TotalSeconds;
	}
}
