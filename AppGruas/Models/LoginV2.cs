/*
 * Username and Password pair, both held as plain strings.
 */
namespace AppGruas.Models
{
    public class LoginV2
    {
        #region Properties

        public string Username { get; set; }
        public string Password { get; set; }

        #endregion
    }
}
