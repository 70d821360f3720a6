/*
 * Holds two integers, LogIn and LogOut, with no logic.
 */
namespace PowerAutomateFlowGenerator.Models
{
    public class LoginInfo
    {
        public int LogIn { get; set; }
        public int LogOut { get; set; }
    }
}
