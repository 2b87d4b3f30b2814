/*
 * Posts the feedback message and e-mail address as JSON to the feedback endpoint after the token
 * is checked and renewed. Each attempt ends in exactly one outcome: a "FeedbackSent"
 * MessagingCenter message on success, or FeedbackError set on any failure. IsBusy stops
 * overlapping sends.
 */
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace welviTec.ViewModel
{
    /// <summary>
    /// Sends the user's feedback message and e-mail address.
    /// </summary>
    public class FeedbackPageViewModel : BaseViewModel
    {
        string _feedbackMsg;
        public string FeedbackMsg
        {
            get { return _feedbackMsg; }
            set { SetProperty(ref _feedbackMsg, value); }
        }

        string _feedbackEmail;
        public string FeedbackEmail
        {
            get { return _feedbackEmail; }
            set { SetProperty(ref _feedbackEmail, value); }
        }

        bool _feedbackError;
        public bool FeedbackError
        {
            get { return _feedbackError; }
            set { SetProperty(ref _feedbackError, value); }
        }

        Command sendFeedbackCommand;
        public Command SendFeedbackCommand
        {
            get { return sendFeedbackCommand ?? (sendFeedbackCommand = new Command(async () => await ExecuteSendFeedbackCommand())); }
        }

        public async Task ExecuteSendFeedbackCommand()
        {
            if (IsBusy)
                return;
            IsBusy = true;
            // Reset at the start of each attempt, so an earlier failure's error does not stay
            // visible during a retry.
            FeedbackError = false;
            bool sent = false;
            try
            {
                await App.TokenManager.ValidateAndRenewToken(App.Current.Token);

                OAuthClient client = new OAuthClient();
                string body = JsonConvert.SerializeObject(new { Email = FeedbackEmail, Message = FeedbackMsg });
                HttpResponseMessage response = await client.SendPostRequestJson(App.Current.Token.access_token, "/api/users/feedback/", body, true);
                // A null response, a non-success status, or any exception (which leaves this line
                // unreached) keeps sent false.
                sent = response != null && response.IsSuccessStatusCode;
            }
            catch
            {
            }
            IsBusy = false;

            // Runs after IsBusy is cleared, so the page sees the result with the busy state
            // already off.
            if (sent)
                MessagingCenter.Send(this, "FeedbackSent");
            else
                FeedbackError = true;
        }
    }
}
