/*
 * Carries a user name, provider, client id and external refresh token for a token refresh.
 */
namespace welviTec.Model
{
    public class RefreshTokenRequest
    {
        public string UserName { get; set; }
        public string Provider { get; set; }
        public string ClientId { get; set; }
        public string ExternalRefreshToken { get; set; }
    }
}
