/*
 * Registration data that ties a user name to an external provider account and its tokens; the
 * token expiry is kept as text.
 */
namespace welviTec.Model
{
    public class NewUser
    {
        public string UserName { get; set; }
        public string Provider { get; set; }
        public string ExternalUserId { get; set; }
        public string ExternalAccessToken { get; set; }
        public string ExternalRefreshToken { get; set; }
        public string ExternalTokenExpiryDate { get; set; }
    }
}
