/*
 * Checks TimeTranslation's conversions between date strings and DateTime, and between longs and
 * TimeSpan, in both directions. Null passes through each as null.
 */
using System;
using Caltevan.API;
using Xunit;

public class TimeTranslationTests
{
	[Fact]
	public void DatesAndTimeSpansTravelBothWays()
	{
		var date = TimeTranslation.GetDateTime("2026-03-04T05:06:07Z");
		// The comparison uses ToUniversalTime, so the parsed value may be in local time.
		Assert.Equal(new DateTime(2026, 3, 4, 5, 6, 7, DateTimeKind.Utc), date.Value.ToUniversalTime());
		Assert.Equal("2026-03-04T05:06:07Z", TimeTranslation.GetDateTimeString(date.Value));
		Assert.Equal("2026-03-04T05:06:07Z", TimeTranslation.GetDateTimeString(date));
		Assert.Null(TimeTranslation.GetDateTimeString((DateTime?)null));

		// 5400 becomes 90 minutes, so the long counts seconds.
		Assert.Equal(TimeSpan.FromMinutes(90), TimeTranslation.GetTimeSpan((long?)5400));
		Assert.Equal(5400L, TimeTranslation.GetTimeSpanLong((TimeSpan?)TimeSpan.FromMinutes(90)));
		Assert.Null(TimeTranslation.GetTimeSpan((long?)null));
		Assert.Null(TimeTranslation.GetTimeSpanLong((TimeSpan?)null));
		Assert.Equal(61L, TimeTranslation.GetTimeSpanLong(TimeTranslation.GetTimeSpan(61L)));
	}

	[Fact]
	public void AnUnreadableDateGivesNull()
	{
		// A date in another format gives null instead of throwing.
		Assert.Null(TimeTranslation.GetDateTime("04/03/2026 05:06"));
		Assert.Null(TimeTranslation.GetDateTime(null));
	}
}
