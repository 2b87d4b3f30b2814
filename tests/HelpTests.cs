/*
 * Checks the help section: the version it shows, the rating link, and the feedback and deletion
 * forms. The test then reads both form submissions back from the server's state file. The expected
 * version comes from versionName in the AndroidManifest.xml that is copied next to the test
 * binaries.
 */
using System;
using System.IO;
using System.Xml.Linq;
using Android.StandIn;
using Newtonsoft.Json.Linq;
using welviTec.Resources;
using Xamarin.Forms;
using Xunit;

namespace welviTec.Tests
{
    [Collection("device")]
    public class HelpTests
    {
        /// <summary>
        /// Waits for the field before typing, because the form opens only after the tap that
        /// precedes this call; later fields of the same form are typed directly.
        /// </summary>
        static void Type(string field, string text)
        {
            Phone.WaitUntil(() => Phone.Find(field) != null);
            Phone.Type(field, text);
        }

        [Fact]
        public void HelpShowsTheVersionAndSendsFeedbackAndDeletionRequest()
        {
            var token = User.StartSignedIn();
            User.Open(AppResources.HelpAndFeedback);
            var manifest = XDocument.Load(Path.Combine(AppContext.BaseDirectory, "AndroidManifest.xml")).Root;
            Phone.WaitFor("v" + manifest.Attribute(XName.Get("versionName", "http://schemas.android.com/apk/res/android")).Value);

            User.Tap(AppResources.RateUs);
            Assert.Contains(Phone.OpenedUris, u => u.Host == "play.google.com");

            User.Tap(AppResources.SendFeedback);
            Type(AppResources.FeedbackHeading, "More festivals please");
            Phone.Type(AppResources.FeedbackEmailHeading, "fan@example");
            // With the incomplete address, the send button must stay disabled; the full address on
            // the next line enables it.
            Assert.False(((Button)Phone.Find(AppResources.FeedbackButtonText)).IsEnabled);
            Phone.Type(AppResources.FeedbackEmailHeading, "fan@example.org");
            User.Tap(AppResources.FeedbackButtonText);
            Phone.WaitFor(AppResources.FeedbackSuccessMsg);
            User.Tap(AppResources.OK);

            User.Tap(AppResources.DeleteAccount);
            Type(AppResources.FeedbackEmailHeading, "fan@example.org");
            Phone.Pick(AppResources.DeleteAccountReasonHeading, AppResources.DeleteReasonPrivacy);
            Phone.Type(AppResources.DeleteAccountCommentHeading, "Thanks");
            User.Tap(AppResources.DeleteButtonText);
            Phone.WaitFor(AppResources.DeletionRequestSuccessMsg);

            // Both submissions must be stored under the user's entry in the server state, each as
            // the first item of its own list.
            var held = HttpRuleTests.State()["Users"][(string)token["user_name"]];
            Assert.Equal("More festivals please", (string)held["Feedback"][0]["Message"]);
            Assert.Equal("fan@example.org", (string)held["Feedback"][0]["Email"]);
            Assert.Equal(AppResources.DeleteReasonPrivacy, (string)held["DeleteRequests"][0]["Reason"]);
            Assert.Equal("Thanks", (string)held["DeleteRequests"][0]["Comment"]);
        }
    }
}
