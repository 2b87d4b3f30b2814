/*
 * Tests token validation with four cases: the expiry is set 60 seconds ahead or 60 seconds behind,
 * and the refresh token is either kept or replaced with "revoked". An unexpired token comes back
 * unchanged in both refresh cases. An expired token with a known refresh token is renewed, and the
 * new token becomes App.Current.Token. With "revoked", the result is null.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Android.StandIn;
using Newtonsoft.Json.Linq;
using Xunit;

namespace welviTec.Tests
{
    [Collection("device")]
    public class TokenTests
    {
        [Theory]
        [InlineData(60, true, "kept")]
        [InlineData(60, false, "kept")]
        [InlineData(-60, true, "renewed")]
        [InlineData(-60, false, "refused")]
        public async Task ValidateAndRenewTokenKeepsAnUnexpiredTokenAndRenewsAnExpiredOne(int expiresInSeconds, bool refreshKnown, string outcome)
        {
            User.Start();
            var stored = User.SignIn();
            // The expiry is set relative to the current UTC time, so -60 is always already
            // expired.
            stored["expires"] = DateTime.UtcNow.AddSeconds(expiresInSeconds);
            var refresh = refreshKnown ? (string)stored["external_refresh_token"] : "revoked";
            stored["external_refresh_token"] = refresh;
            var token = App.TokenManager.CreateTokenFromString(stored.ToString());
            var result = await Phone.Run(() => App.TokenManager.ValidateAndRenewToken(token));
            switch (outcome)
            {
                case "kept":
                    Assert.Same(token, result);
                    Assert.Same(token, App.Current.Token);
                    break;
                case "renewed":
                    Assert.Same(result, App.Current.Token);
                    Assert.NotEqual((string)stored["access_token"], result.access_token);
                    Assert.True(result.expires > DateTime.UtcNow);
                    // Renewal changes the access token but keeps the same refresh token.
                    Assert.Equal(refresh, result.external_refresh_token);
                    // The server must accept the renewed token and answer with a JSON object.
                    Assert.StartsWith("{", User.Call(HttpMethod.Get, "/api/users/config/", JObject.FromObject(result)));
                    break;
                default:
                    Assert.Null(result);
                    Assert.NotSame(token, App.Current.Token);
                    break;
            }
        }
    }
}
