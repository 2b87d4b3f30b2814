/*
 * Holds a token response from an external provider, with field names matching the OAuth 2.0 token
 * response.
 */
namespace welviTec.Model
{
    public class ExternalToken
    {
        public string access_token { get; set; }
        public string token_type { get; set; }
        public string refresh_token { get; set; }
        public int expires_in { get; set; }
    }
}
