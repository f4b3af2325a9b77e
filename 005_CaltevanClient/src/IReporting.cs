/*
 * Declares the reporting calls a client can make. Each one takes an account login, a user login
 * and a password first, then its report parameters. Each returns its result wrapped in a
 * FallibleResponse of the matching type from Caltevan.Client.Reporting.
 */
using Caltevan.API;
using Caltevan.Client.Reporting;

namespace Caltevan.Client
{
    public interface IReporting
    {
        /// <summary>
        /// Takes one breakdownBy dimension, while Grid takes two. Dates are passed as plain
        /// strings, so their format is left to the implementation.
        /// </summary>
        FallibleResponse<PieSlice[]> Breakdown(string accountLogin, string userLogin, string password, string breakdownBy,
                                               string taskNameFilter, CustomFieldFilter[] customFieldFilters, string dateFrom,
                                               string dateTo, long[] userIds);

        /// <summary>
        /// The two breakdown dimensions produce a GridTable, whose Footer is shaped like a GridRow.
        /// </summary>
        FallibleResponse<GridTable> Grid(string accountLogin, string userLogin, string password,
                                               string breakdownBy1, string breakdownBy2,
                                               string taskNameFilter, CustomFieldFilter[] customFieldFilters, string dateFrom,
                                               string dateTo, long[] userIds);

        FallibleResponse<TimeSegment[]> TimeLog(string accountLogin, string userLogin, string password,
                                               string taskNameFilter, CustomFieldFilter[] customFieldFilters, string dateFrom,
                                               string dateTo, long[] userIds);

        /// <summary>
        /// Takes a single startDate instead of a dateFrom and dateTo range, unlike the other report
        /// calls.
        /// </summary>
        FallibleResponse<TimesheetLine[]> Timesheet(string accountLogin, string userLogin, string password, string startDate,
                                               string breakdownBy, string taskNameFilter, CustomFieldFilter[] customFieldFilters,
                                               long[] userIds);

        /// <summary>
        /// Has no task name or custom field filters, only the date range and the user ids.
        /// </summary>
        FallibleResponse<UserSync[]> UserSyncs(string accountLogin, string userLogin, string password,
                                               string dateFrom, string dateTo, long[] userIds);
    }
}
