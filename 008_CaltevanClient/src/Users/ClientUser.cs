/*
 * External user record that adds an organization and an invoice address to User.
 */
namespace Caltevan.Client.Users
{
    public class ClientUser : User
    {
        public string ClientOrganization;

        public string ClientInvoiceAddress;
    }
}
