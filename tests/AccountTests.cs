/*
 * Drives the app through signing in and managing the account, and checks what results: the
 * notification channels created at start, a new user reaching the settings page after allowing
 * access, a denied sign-in staying on the login page, a stored expired token being renewed or
 * sending the user back to login, and logout removing the stored account. StoredAccounts counts
 * the accounts saved under the service "rennozo", so tests can assert whether sign-in stored one
 * and whether logout removed it.
 */
using System;
using System.IO;
using System.Linq;
using Android.App;
using Android.StandIn;
using Newtonsoft.Json.Linq;
using welviTec.View;
using Xamarin.Auth;
using Xunit;

namespace welviTec.Tests
{
    /// <summary>
    /// xUnit runs the test classes of one collection one after another, so these tests never
    /// overlap with other "device" tests.
    /// </summary>
    [Collection("device")]
    public class AccountTests
    {
        static int StoredAccounts => AccountStore.Create(Application.Context).FindAccountsForService("rennozo").Count();

        [Fact]
        public void StartWithoutAccountCreatesChannelsAndShowsLogin()
        {
            var activity = User.Start();
            Phone.WaitFor("Log in with Spotify");
            var manager = (NotificationManager)activity.GetSystemService(Android.Content.Context.NotificationService);
            // The channel ids are sorted before comparing, so the order in which the app creates
            // the channels does not matter.
            Assert.Equal(new[] { "default", "defaultupcoming", "festivals", "general" }, manager.NotificationChannels.Select(c => c.Id).OrderBy(i => i));
        }

        [Fact]
        public void SignInAsNewUserLeadsToSetup()
        {
            User.Start();
            User.Tap("Log in with Spotify");
            // A connection that drops and comes back leaves the sign-in page open.
            Phone.WaitFor("Allow");
            Phone.Online = false;
            Phone.Online = true;
            User.Tap("new");
            User.Tap("Allow");
            Phone.WaitFor("Account connected");
            Phone.WaitUntil(() => StoredAccounts == 1);
            Assert.IsType<SettingsPage>(Phone.CurrentPage);
        }

        [Fact]
        public void DeniedSignInShowsTheLoginError()
        {
            User.Start();
            User.Tap("Log in with Spotify");
            User.Tap("Deny");
            Phone.WaitFor(Resources.AppResources.LoginErrorMsg);
            Assert.IsType<LoginPage>(Phone.CurrentPage);
            Assert.Equal(0, StoredAccounts);
        }

        [Fact]
        public void StoredExpiredTokenIsRenewedAtStart()
        {
            var token = User.SignUp();
            // Dating expiry a minute in the past makes the stored token already expired at start.
            // The assertions then require a different access token with a later expiry.
            token["expires"] = DateTime.UtcNow.AddMinutes(-1);
            User.StartWith(token);
            Phone.WaitFor("Your top festivals");
            Assert.True(App.Current.Token.expires > DateTime.UtcNow);
            Assert.NotEqual((string)token["access_token"], App.Current.Token.access_token);
        }

        [Fact]
        public void StoredTokenThatCannotBeRenewedLeadsToLogin()
        {
            var token = User.SignUp();
            token["expires"] = DateTime.UtcNow.AddMinutes(-1);
            // With the refresh token replaced as well, renewal is expected to fail and the app to
            // fall back to the login page.
            token["external_refresh_token"] = "revoked";
            User.StartWith(token);
            Phone.WaitFor("Log in with Spotify");
        }

        [Fact]
        public void LogoutForgetsTheStoredAccount()
        {
            User.StartSignedIn();
            User.Open(Resources.AppResources.Logout);
            Phone.WaitFor("Log in with Spotify");
            Phone.WaitUntil(() => StoredAccounts == 0);
            // Restarting with the data kept shows that the logout lasts past a restart rather than
            // only clearing the screen.
            User.Start(keepData: true);
            Phone.WaitFor("Log in with Spotify");
        }
    }
}
