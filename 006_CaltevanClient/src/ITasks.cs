/*
 * Declares task operations on a Caltevan account. Every call takes the account login, user login
 * and password, so credentials travel with each request. Each result comes wrapped in a
 * FallibleResponse.
 */
using Caltevan.API;
namespace Caltevan.Client
{
    public interface ITasks
    {
        /// <summary>
        /// The returned long is the task id that DeleteTask and UpdateTask take later.
        /// </summary>
        FallibleResponse<long> CreateTask(string accountLogin, string userLogin, string password, string name, string notes, Tasks.TaskCustomFieldValue[] customValues);
        FallibleResponse DeleteTask(string accountLogin, string userLogin, string password, long id);
        FallibleResponse<Tasks.Task[]> ListTasks(string accountLogin, string userLogin, string password, string taskNameFilter, Tasks.CustomFieldFilter[] customFieldFilters);
        FallibleResponse UpdateTask(string accountLogin, string userLogin, string password, long id, string name, string notes, Tasks.TaskCustomFieldValue[] customValues);
    }
}
