/*
 * Declares the user-management calls: create, list and update, each for account users and for
 * client users. Every method first takes three credentials (an account login, a user login and a
 * password) that identify the caller and are separate from the login and password of the user
 * being written. Results come back as FallibleResponse values, generic where a value is returned.
 */
using Caltevan.Client.Users;

namespace Caltevan.Client
{
    /// <summary>
    ///     Responsible for managing users.
    /// </summary>
    public interface IUsers
    {
        /// <summary>
        /// The access credentials come first and the new user's name, login, password and email
        /// follow; the five trailing values match the AccountUser fields Admin through
        /// SuperviseeIds, whose ids share the long type of User.Id.
        /// </summary>
        Caltevan.API.FallibleResponse<long> CreateAccountUser(
            string                   accessAccountLogin,
            string                   accessUserLogin,
            string                   accessPassword,
            string                   name,
            string                   login,
            string                   password,
            string                   email,
            bool                     enabled,
            bool                     admin,
            bool                     fiscal,
            bool                     manager,
            long[]                   supervisorIds,
            long[]                   superviseeIds);

        /// <summary>
        /// Shares the credential and user fields with CreateAccountUser, but the role flags and id
        /// lists are replaced by the two strings that ClientUser stores.
        /// </summary>
        Caltevan.API.FallibleResponse<long> CreateClientUser(
            string                   accessAccountLogin,
            string                   accessUserLogin,
            string                   accessPassword,
            string                   name,
            string                   login,
            string                   password,
            string                   email,
            bool                     enabled,
            string                   clientOrganization,
            string                   clientInvoiceAddress);

        /// <summary>
        /// Lists all internal users registered under the given account.
        /// </summary>
        Caltevan.API.FallibleResponse<Caltevan.Client.Users.AccountUser[]> ListAccountUsers(
            string         accountLogin,
            string         userLogin,
            string         password);

        /// <summary>
        /// Lists all external users registered under the given account.
        /// </summary>
        Caltevan.API.FallibleResponse<Caltevan.Client.Users.ClientUser[]> ListClientUsers(
            string         accountLogin,
            string         userLogin,
            string         password);

        /// <summary>
        /// Takes the same values as CreateAccountUser plus an id of the type User.Id holds; unlike
        /// the create calls, its response carries no value.
        /// </summary>
        Caltevan.API.FallibleResponse UpdateAccountUser(
            string                   accessAccountLogin,
            string                   accessUserLogin,
            string                   accessPassword,
            long                     id,
            string                   name,
            string                   login,
            string                   password,
            string                   email,
            bool                     enabled,
            bool                     admin,
            bool                     fiscal,
            bool                     manager,
            long[]                   supervisorIds,
            long[]                   superviseeIds);

        /// <summary>
        /// Same shape as CreateClientUser with an id added; the response carries no value.
        /// </summary>
        Caltevan.API.FallibleResponse UpdateClientUser(
            string                   accessAccountLogin,
            string                   accessUserLogin,
            string                   accessPassword,
            long                     id,
            string                   name,
            string                   login,
            string                   password,
            string                   email,
            bool                     enabled,
            string                   clientOrganization,
            string                   clientInvoiceAddress);
    }
}
