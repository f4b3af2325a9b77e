/*
 * Holds one custom field's id, name and value, as listed in a segment's task custom values.
 */
namespace Caltevan.Client.TimeSegments
{
    public class CustomFieldValue
    {
        public long CustomFieldId;

        public string CustomFieldName;

        public string Value;
    }
}
