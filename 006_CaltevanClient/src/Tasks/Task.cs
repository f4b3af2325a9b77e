/*
 * Holds a task as ListTasks returns it. Unlike TaskCustomFieldValue, which is used for writes,
 * each custom value here also carries the field's name.
 */
using Caltevan.API;
namespace Caltevan.Client.Tasks
{
    public class Task
    {
        public long Id;
        public string Name;
        public string Notes;
        public CustomFieldValue[] CustomValues;
    }
    
    public class CustomFieldValue
    {
        public long CustomFieldId;
        public string CustomFieldName;
        public string Value;
    }
}
