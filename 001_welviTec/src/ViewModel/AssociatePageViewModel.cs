/*
 * Finishes an external sign-in for a user without a local account. The redirect URL's parameters
 * give the provider and external tokens, the user supplies a user name, and AssociateUser
 * registers them with the server. On success the original redirect text, not the server's answer,
 * is handed to App.Current.HandleTokenResponse.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json;
using welviTec.Core;
using welviTec.Model;
using welviTec.Resources;

namespace welviTec.ViewModel
{
    /// <summary>
    /// Registers a local account, under a chosen user name, for an external sign-in.
    /// </summary>
    public class AssociatePageViewModel : BaseViewModel
    {
        readonly string response;
        readonly Dictionary<string, string> parameters;

        public AssociatePageViewModel(string resp)
        {
            response = resp;
            // The redirect must carry provider, external_access_token and external_refresh_token,
            // or AssociateUser throws on the lookup.
            parameters = HttpUtility.ParseQueryString(resp);
        }

        string _userName;
        public string UserName
        {
            get { return _userName; }
            set
            {
                if (_userName == value)
                    return;
                _userName = value;
                OnPropertyChanged(nameof(UserName));
                OnPropertyChanged(nameof(HasValidInput));
            }
        }

        public bool HasValidInput { get { return !string.IsNullOrEmpty(UserName); } }

        string _responseMsg;
        public string ResponseMsg
        {
            get { return _responseMsg; }
            set { SetProperty(ref _responseMsg, value); }
        }

        public async Task AssociateUser()
        {
            // Returns at once if a request is already running, so a second tap sends nothing.
            if (IsBusy)
                return;
            IsBusy = true;
            ResponseMsg = "";

            NewUser newUser = new NewUser
            {
                UserName = UserName,
                Provider = parameters["provider"],
                ExternalAccessToken = parameters["external_access_token"],
                ExternalRefreshToken = parameters["external_refresh_token"]
            };

            OAuthClient client = new OAuthClient();
            // Sent with an empty string as the access token.
            string result = await client.SendPostRequestJson("", "/api/account/RegisterExternal", JsonConvert.SerializeObject(newUser));
            IsBusy = false;

            // Any non-empty answer counts as success; null or empty shows the generic error text.
            if (string.IsNullOrEmpty(result))
                ResponseMsg = AppResources.ErrorMsg;
            else
                App.Current.HandleTokenResponse(response, true);
        }
    }
}
