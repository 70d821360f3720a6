/*
 * Holds a user name and password with flags for authenticated and admin status.
 */
namespace PowerAutomateFlowGenerator.Models
{
    public class LoginCredentials
    {
        public string UserName { get; set; }
        public string Password { get; set; }
        public bool isAuthenticated { get; set; }
        public bool isAdmin { get; set; }
    }
}
