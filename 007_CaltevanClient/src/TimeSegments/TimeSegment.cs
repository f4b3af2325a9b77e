/*
 * Holds one time segment from the list methods: start, end, duration and notes, plus its task with
 * custom values and its user.
 */
namespace Caltevan.Client.TimeSegments
{
    public class TimeSegment
    {
        public long Id;
        public string Start;
        public string End;
        public long Duration;
        public string Notes;
        public long TaskId;
        public string TaskName;
        public CustomFieldValue[] TaskCustomValues;
        public long UserId;
        public string UserName;
    }
}
