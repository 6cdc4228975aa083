/*
 * Holds a login request's username, password, app and version as settable strings.
 */
namespace BRIVINEX.Models.Request
{
    public class LoginRequest
    {
        public string Username { get; set; }
        public string Password { get; set; }
        public string App { get; set; }
        public string Version { get; set; }
    }
}
