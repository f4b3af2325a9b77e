/*
 * Pairs a custom field id with filter text for ListTasks.
 */
using Caltevan.API;
namespace Caltevan.Client.Tasks
{
    public class CustomFieldFilter
    {
        public long customFieldId;
        public string filter;
    }
}
