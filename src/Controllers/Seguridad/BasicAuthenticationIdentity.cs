/*
 * Identity with AuthenticationType "Basic" that also carries the supplied password; for "token@"
 * users this holds a session value.
 */
using System.Security.Principal;

namespace Controllers.Seguridad
{
    public class BasicAuthenticationIdentity : GenericIdentity
    {
        public string Password { get; set; }
        public BasicAuthenticationIdentity(string name, string password)
            : base(name, "Basic")
        {
            Password = password;
        }
    }
}
