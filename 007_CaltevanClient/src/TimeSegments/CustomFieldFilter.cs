/*
 * Holds one custom-field filter: a custom-field id paired with filter text.
 */
namespace Caltevan.Client.TimeSegments
{
    public class CustomFieldFilter
    {
        public long customFieldId;

        public string filter;
    }
}
