/*
 * Fetches the festival chart into the shared App.Festivals and raises App.FestivalsBusy while the
 * request runs. When asked, it then sends ReloadFestivals so the chart page rebuilds from that
 * collection.
 */
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Newtonsoft.Json;
using welviTec.Model;
using Xamarin.Forms;

namespace welviTec.Core
{
    /// <summary>
    /// Loads the festival chart into App.Festivals and tells the chart page to reload from it.
    /// </summary>
    public class FestivalManager
    {
        public async Task LoadFestivals(bool reload)
        {
            App.FestivalsBusy = true;
            try
            {
                await App.TokenManager.ValidateAndRenewToken(App.Current.Token);

                OAuthClient client = new OAuthClient();
                string response = await client.SendGetRequest(App.Current.Token.access_token, "/api/festivals/chart/");
                // A null or empty answer keeps the previous App.Festivals.
                if (!string.IsNullOrEmpty(response))
                {
                    App.Festivals = JsonConvert.DeserializeObject<ObservableCollection<FestivalChartResult>>(response);
                }
            }
            catch
            {
            }
            // The catch swallows every failure, so the busy flag always drops and the reload
            // message still goes.
            App.FestivalsBusy = false;

            if (reload)
            {
                // Sent on the main thread with this manager as sender; subscribers must listen for
                // FestivalManager and "ReloadFestivals".
                Device.BeginInvokeOnMainThread(() => MessagingCenter.Send(this, "ReloadFestivals"));
            }
        }
    }
}
