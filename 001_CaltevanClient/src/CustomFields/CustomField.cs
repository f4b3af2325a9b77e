/*
 * Plain data holder for a custom field, with an id, four text fields and one flag.
 */
namespace Caltevan.Client.CustomFields
{
    public class CustomField
    {
        public long Id;
        public string Name;
        public string Notes;
        public string MatchPattern;
        public string FormatPattern;
        public bool RemoveMatchFromName;
    }
}
