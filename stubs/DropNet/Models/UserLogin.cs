// Stand-in for DropNet's UserLogin: an OAuth token pair of a Dropbox user.
namespace DropNet.Models
{
    public class UserLogin
    {
        public string Token { get; set; }

        public string Secret { get; set; }
    }
}
