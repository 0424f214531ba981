namespace SicarX.Models
{
    /// <summary>
    /// Sign-in bodies: the account call trades email and hashed password for a jwt, and the login
    /// call trades that jwt and a branch for the session token.
    /// </summary>
    public class Account
    {
        public string email { get; set; }
        public string password { get; set; }
    }

    public class AccountRes
    {
        public string jwt { get; set; }
    }

    public class LoginSicarX
    {
        public string jwt { get; set; }
        public int branchId { get; set; }
    }

    /// <summary>
    /// The signed-in user, whose uuid goes with every sale.
    /// </summary>
    public class SelfUser
    {
        public string uuid { get; set; }
    }

    /// <summary>
    /// Error body of the REST calls.
    /// </summary>
    public class ResponseError
    {
        public string message { get; set; }
        public string error { get; set; }

        public string GetError()
        {
            return string.IsNullOrEmpty(message) ? error : message;
        }
    }
}
