// Stand-in for the outside library DropNet: the user's OAuth token pair.
namespace DropNet.Models
{
    /// <summary>An OAuth token and its secret (a request token during sign-in, then the access token).</summary>
    public class UserLogin
    {
        public string Token { get; set; }

        public string Secret { get; set; }
    }
}
