/*
 * Declares the time-segment operations: create, delete, list, list uninvoiced and update. Each one
 * takes account login, user login and password on every call, and each wraps its result in a
 * FallibleResponse.
 */
using Caltevan.API;
using Caltevan.Client.TimeSegments;

namespace Caltevan.Client
{
    public interface ITimeSegments
    {
        FallibleResponse<long> CreateTimeSegment(string accountLogin, string userLogin, string password, long userId, long taskId, string start, string end, string notes);

        FallibleResponse DeleteTimeSegment(string accountLogin, string userLogin, string password, long id);

        /// <summary>
        /// Both list methods take the same filters; limit is nullable, so a caller can leave it
        /// unset.
        /// </summary>
        FallibleResponse<TimeSegment[]> ListTimeSegments(string accountLogin, string userLogin, string password, long? limit, string taskNameFilter, CustomFieldFilter[] customFieldFilters, string dateFrom, string dateTo, long[] userIds);
        FallibleResponse<TimeSegment[]> ListUninvoicedTimeSegments(string accountLogin, string userLogin, string password, long? limit, string taskNameFilter, CustomFieldFilter[] customFieldFilters, string dateFrom, string dateTo, long[] userIds);

        FallibleResponse UpdateTimeSegment(string accountLogin, string userLogin, string password, long id, long taskId, string start, string end, string notes);
    }
}
