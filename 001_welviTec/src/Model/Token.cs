/*
 * Carries an access token and its metadata. It is either filled by Json.NET through the
 * parameterless constructor or built by parsing a raw token response string together with a
 * separately supplied external refresh token. Numbers and dates that are absent or can't be parsed
 * keep their default values.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace welviTec.Model
{
    public class Token
    {
        public string user_name { get; set; }

        public UserConfig user_config { get; set; }

        public string access_token { get; set; }

        public string external_refresh_token { get; set; }

        public string token_type { get; set; }

        public int expires_in { get; set; }

        public DateTime issued { get; set; }

        public DateTime expires { get; set; }

        public string notificationHubRegId { get; set; }

        [JsonConstructor]
        public Token() { }

        /// <summary>
        /// Reads fields dynamically from the parsed JSON, where a missing property yields null.
        /// JToken.Parse throws if tokenStr is not valid JSON.
        /// </summary>
        public Token(string tokenStr, string externalRefreshToken)
        {
            dynamic temp = JToken.Parse(tokenStr);
            user_name = temp.user_name;
            access_token = temp.access_token;
            external_refresh_token = externalRefreshToken;
            token_type = temp.token_type;

            int intExpires = 0;

            // Converting to a string first lets TryParse accept expires_in whether it arrives as a
            // JSON number or a string. If parsing fails, the field stays 0.
            if (int.TryParse((string)temp.expires_in?.ToString(), out intExpires))
            {
                expires_in = intExpires;
            }

            DateTime issuedTimestamp;
            if (DateTime.TryParse((string)temp.issued?.ToString(), out issuedTimestamp))
            {
                issued = issuedTimestamp;
                // SpecifyKind only relabels the parsed value as UTC. It does not shift its clock
                // time.
                this.issued = DateTime.SpecifyKind(this.issued, DateTimeKind.Utc);
            }

            DateTime expiresTimestamp;
            if (DateTime.TryParse((string)temp.expires?.ToString(), out expiresTimestamp))
            {
                expires = expiresTimestamp;
                // Same handling as issued: an absent or unparseable expires leaves DateTime's
                // default value.
                this.expires = DateTime.SpecifyKind(this.expires, DateTimeKind.Utc);
            }
        }
    }
}
