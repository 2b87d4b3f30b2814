/*
 * Collects a deletion reason, an e-mail address and a comment, and posts them as JSON to the
 * delete-request endpoint after the token is checked and renewed. The reason picker's index drives
 * both the selected reason and whether the send button is enabled. IsBusy stops a second send
 * while one is running. Only a successful send is announced, through a "DeletionRequestSent"
 * MessagingCenter message; errors are swallowed.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using welviTec.Resources;
using Xamarin.Forms;

namespace welviTec.ViewModel
{
    /// <summary>
    /// Sends a request to delete the account, with a reason, an e-mail address and a comment.
    /// </summary>
    public class DeleteAccountPageViewModel : BaseViewModel
    {
        public IList<string> ReasonList { get; } = new List<string>
        {
            AppResources.DeleteReasonNotUsing,
            AppResources.DeleteReasonNotifications,
            AppResources.DeleteReasonPrivacy,
            AppResources.DeleteReasonOther
        };

        /// <summary>
        /// -1 means no reason chosen yet, so EnableButton starts false until the picker sets an
        /// index from 0 to 3.
        /// </summary>
        int _reasonSelectedIndex = -1;
        public int ReasonSelectedIndex
        {
            get { return _reasonSelectedIndex; }
            set
            {
                if (_reasonSelectedIndex == value)
                    return;
                _reasonSelectedIndex = value;
                OnPropertyChanged(nameof(ReasonSelectedIndex));
                // EnableButton is computed from the index and has no setter, so it has to be
                // raised here, or the button would not react to a pick.
                OnPropertyChanged(nameof(EnableButton));
            }
        }

        public bool EnableButton { get { return ReasonSelectedIndex >= 0; } }

        string _deleteEmail;
        public string DeleteEmail
        {
            get { return _deleteEmail; }
            set { SetProperty(ref _deleteEmail, value); }
        }

        string _deleteComment;
        public string DeleteComment
        {
            get { return _deleteComment; }
            set { SetProperty(ref _deleteComment, value); }
        }

        Command sendDeleteRequestCommand;
        public Command SendDeleteRequestCommand
        {
            get { return sendDeleteRequestCommand ?? (sendDeleteRequestCommand = new Command(async () => await ExecuteSendDeleteRequestCommand())); }
        }

        public async Task ExecuteSendDeleteRequestCommand()
        {
            if (IsBusy)
                return;
            IsBusy = true;
            bool sent = false;
            try
            {
                await App.TokenManager.ValidateAndRenewToken(App.Current.Token);

                OAuthClient client = new OAuthClient();
                // The reason is sent as its localized display text, not as the index. An index of
                // -1 makes the list indexer throw, which the catch swallows, so nothing is sent.
                string body = JsonConvert.SerializeObject(new { Email = DeleteEmail, Reason = ReasonList[ReasonSelectedIndex], Comment = DeleteComment });
                HttpResponseMessage response = await client.SendPostRequestJson(App.Current.Token.access_token, "/api/users/deleterequest/", body, true);
                // A null response or a non-success status both count as not sent.
                sent = response != null && response.IsSuccessStatusCode;
            }
            catch
            {
            }
            // Cleared after the try/catch, so a thrown error does not leave the view model busy.
            IsBusy = false;

            if (sent)
                MessagingCenter.Send(this, "DeletionRequestSent");
        }
    }
}
