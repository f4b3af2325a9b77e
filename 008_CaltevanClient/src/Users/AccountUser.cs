/*
 * Internal user record that adds role flags and supervisor and supervisee id lists to User.
 */
namespace Caltevan.Client.Users
{
    public class AccountUser : User
    {
        public bool Admin;

        public bool Fiscal;

        public bool Manager;

        public long[] SupervisorIds;

        public long[] SuperviseeIds;
    }
}
