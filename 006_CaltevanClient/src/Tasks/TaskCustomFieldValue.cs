/*
 * Custom field id and value, passed in arrays to CreateTask and UpdateTask.
 */
using Caltevan.API;
namespace Caltevan.Client.Tasks
{
    public class TaskCustomFieldValue
    {
        public long customFieldId;
        public string value;
    }
    
    
}
