/*
 * Declares create, delete, list and update operations on custom fields; each takes an account
 * login, user login and password before its own arguments.
 */
using Caltevan.API;
using Caltevan.Client.CustomFields;

namespace Caltevan.Client
{
    public interface ICustomFields
    {
        FallibleResponse<long> CreateCustomField(string accountLogin, string userLogin, string password,
            string name, string notes, string matchPattern, string formatPattern, bool removeMatchFromName);

        FallibleResponse DeleteCustomField(string accountLogin, string userLogin, string password, long id);

        FallibleResponse<CustomField[]> ListCustomFields(string accountLogin, string userLogin, string password);

        /// <summary>
        /// Takes the same field values as creation, plus the id of the field to change.
        /// </summary>
        FallibleResponse UpdateCustomField(string accountLogin, string userLogin, string password, long id,
            string name, string notes, string matchPattern, string formatPattern, bool removeMatchFromName);
    }
}
