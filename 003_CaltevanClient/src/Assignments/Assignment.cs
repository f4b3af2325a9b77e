/*
 * Plain data shapes with public fields and no logic: Assignment ties a task to a user and holds
 * its CustomFieldValue entries, and CustomFieldFilter narrows assignment listings by one custom
 * field.
 */
using Caltevan.API;
namespace Caltevan.Client.Assignments
{
    public class CustomFieldFilter
    {
        public long customFieldId;
        public string filter;
    }

    public class Assignment
    {
        public string Complete;
        public string Due;
        public long? Estimate;
        public long Id;
        public CustomFieldValue[] TaskCustomValues;
        public long TaskId;
        public string TaskName;
        public long Time;
        public long UserId;
        public string UserName;
    }

     public class CustomFieldValue
    {
        public long CustomFieldId;
        public string CustomFieldName;
        public string Value;
    }
}
