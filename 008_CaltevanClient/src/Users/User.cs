/*
 * Abstract base holding the id, name, login, email and enabled flag that both user kinds share.
 */
namespace Caltevan.Client.Users
{
    public abstract class User
    {
        public long Id;

        public string Name;

        public string Login;

        public string Email;

        public bool Enabled;
    }
}
