/*
 * Contract for creating, listing, updating and deleting assignments; every method takes account
 * login, user login and password, and wraps its outcome in FallibleResponse.
 */
using Caltevan.API;
using Caltevan.Client.Assignments;

namespace Caltevan.Client
{
    public interface IAssignments
    {
        FallibleResponse CreateAssignments(string accountLogin, string userLogin, string password, long[] taskIds, long[] userIds, string due, long? estimate);
        FallibleResponse DeleteAssignments(string accountLogin, string userLogin, string password, long[] assignmentIds);
        /// <summary>
        /// Listing alone returns data: Assignments narrowed by query type, task name, custom fields
        /// and users.
        /// </summary>
        FallibleResponse<Assignment[]> ListAssignments(string accountLogin, string userLogin, string password, AssignmentQueryType assignmentType, string taskNameFilter, CustomFieldFilter[] customFieldFilters, long[] userIds);
        FallibleResponse UpdateAssignments(string accountLogin, string userLogin, string password, long[] assignmentIds, string due, long? estimate);
    }
}
