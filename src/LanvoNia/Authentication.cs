/*
 * Two credential holders whose public properties form the JSON request body that
 * TimeRecorderService posts to its Login and SignUp endpoints. LoginInfo carries a user name and
 * password, and SignUpInfo adds an email; both can be built empty and filled later.
 */
namespace LanvoNia
{
    public class LoginInfo
    {
        public LoginInfo()
        {
        }

        public LoginInfo(string userName, string password)
        {
            this.UserName = userName;
            this.Password = password;
        }

        public string UserName { get; set; }
        public string Password { get; set; }
    }

    public class SignUpInfo
    {
        public SignUpInfo()
        {
        }

        public SignUpInfo(string userName, string email, string password)
        {
            this.UserName = userName;
            this.Email = email;
            this.Password = password;
        }

        public string UserName { get; set; }
        public string Email { get; set; }
        public string Password { get; set; }
    }
}
