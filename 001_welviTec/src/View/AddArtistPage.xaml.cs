/*
 * Lets the user search for artists and, after a confirmation dialog, add, reactivate or deactivate
 * a tapped result through ArtistManager. The tap handler picks the action from the SearchArtist's
 * UserArtist and DeleteFlag: an artist the user doesn't have yet is added, one the user has that
 * is flagged deleted is activated, and any other is deactivated. vm.IsBusy is set around each
 * server call and makes the handler ignore taps while it is set. An add answered with Forbidden
 * opens a modal login page and listens for "AuthUpdateResult", and a "Success" result reruns the
 * add with the same stored artist and manager.
 */
using System;
using System.Net;
using welviTec.Resources;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using welviTec.Model;
using Microsoft.AppCenter.Analytics;
using welviTec.ViewModel;

namespace welviTec.View
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class AddArtistPage : ContentPage
	{
        AddArtistPageViewModel vm;
        ArtistManager artistManager;

        /// <summary>
        /// Kept in a field, not a local, so the retry after re-authentication can add the same
        /// artist again.
        /// </summary>
        SearchArtist artist;
        public AddArtistPage ()
		{
			InitializeComponent();
            vm = new AddArtistPageViewModel();
            BindingContext = vm;

            artistsListView.ItemTapped += async (sender, args) => {
                // Ignores taps with no selected row and taps made while a server call is still
                // running.
                if (artistsListView.SelectedItem == null || vm.IsBusy)
                    return;

                artist = artistsListView.SelectedItem as SearchArtist;
                artistManager = new ArtistManager();

                // Not the user's artist yet: add. The user's artist with DeleteFlag set:
                // reactivate. Otherwise: deactivate.
                if (!artist.UserArtist)
                {
                    if (await DisplayAlert(AppResources.AddArtistHeading, AppResources.AddArtistPrompt, AppResources.Yes, AppResources.Cancel))
                        await StartAddArtistProcess();
                }
                else if (artist.UserArtist && artist.DeleteFlag)
                {
                    if (await DisplayAlert(AppResources.ActivateArtistHeadingSingle, AppResources.AddArtistActivatePrompt, AppResources.Yes, AppResources.Cancel))
                    {
                        vm.IsBusy = true;
                        await artistManager.ActivateArtist(new List<string>() { artist.ProviderArtistId });
                        vm.IsBusy = false;
                        // Tells other pages to reload their artist lists before this page closes.
                        MessagingCenter.Send(this, "RefreshArtistList");
                        await Navigation.PopAsync();
                    }
                }
                else
                {
                    if (await DisplayAlert(AppResources.DeactivateArtistHeadingSingle, AppResources.AddArtistDeactivatePrompt, AppResources.Yes, AppResources.Cancel))
                    {
                        vm.IsBusy = true;
                        await artistManager.DeactivateArtist(new List<string>() { artist.ProviderArtistId });
                        vm.IsBusy = false;
                        MessagingCenter.Send(this, "RefreshArtistList");
                        await Navigation.PopAsync();
                    }
                }
                    

                // Clears the highlight after every branch, including when the user cancels a
                // dialog.
                artistsListView.SelectedItem = null;
            };

            // Pressing return in the search box runs the same search command as the view model.
            searchEntry.Completed += (s, e) =>
            {
                vm.SearchArtistsCommand.Execute(null);
            };
        }

        /// <summary>
        /// Sends the stored artist to the server and picks what to show from the HTTP status: OK
        /// reports success and closes the page, Forbidden offers a permission login, and any other
        /// status shows an error and closes the page.
        /// </summary>
        async System.Threading.Tasks.Task StartAddArtistProcess()
        {
            if (artist == null)
                return;

            bool answer = false;

            vm.IsBusy = true;
            var result = await artistManager.AddArtist(artist);
            vm.IsBusy = false;

            if (result.StatusCode == HttpStatusCode.OK)
            {
                MessagingCenter.Send(this, "RefreshArtistList");

                string addResult;
                addResult = await result.Content.ReadAsStringAsync();
                // The response body decides the message: any body other than "0" shows the success
                // text that mentions releases.
                if (addResult != "0")
                    Device.BeginInvokeOnMainThread(async () => {
                        await DisplayAlert(AppResources.Success, AppResources.AddArtistSuccessMsgWithReleases, AppResources.OK);
                        await Navigation.PopAsync();
                    });
                else
                    Device.BeginInvokeOnMainThread(async () => {
                        await DisplayAlert(AppResources.Success, AppResources.AddArtistSuccessMsg, AppResources.OK);
                        await Navigation.PopAsync();
                    });
            }

            else if (result.StatusCode == HttpStatusCode.Forbidden)
            {
                // The dialog only asks for extra permission; if the user cancels, nothing else
                // happens and the page stays open.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    
                    answer = await DisplayAlert(AppResources.AdditionalPermissionHeading, AppResources.AdditionalPermissionPrompt, AppResources.OK, AppResources.Cancel);

                    if (answer)
                    {
                        var authUri = App.base_url + "/api/Account/ExternalLogin?provider=Spotify" +
                                  "&response_type=token&client_id=" + "welviTec" +
                                  "&redirect_uri=" + "signedin://authupdatecomplete.html";

                        // Subscribes before the login page is pushed, so the login result cannot
                        // arrive before anything is listening for it.
                        SubscribeToAuthResult();
                        WebViewPage webViewPage = new WebViewPage(authUri);
                        await this.Navigation.PushModalAsync(webViewPage);
                    }
                });
            }
                
            else
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await DisplayAlert(AppResources.Error, AppResources.AddArtistErrorMsg, AppResources.OK);
                    await Navigation.PopAsync();
                });

            // Counts only an add that succeeded; a Forbidden attempt is counted once its retry
            // succeeds.
            if (result.StatusCode == HttpStatusCode.OK && !App.IsDebugMode)
            {
                Analytics.TrackEvent("Artist Added", new Dictionary<string, string>
                {
                    {"Platform", App.DevicePlatform},
                    {"User", App.UserName}
                });
            }
        }

        void SubscribeToAuthResult()
        {
            MessagingCenter.Subscribe<App, string>(this, "AuthUpdateResult", (sender, arg) =>
            {
                // Unsubscribes on the first result, so one login leads to at most one retry, and a
                // later Forbidden can subscribe again.
                MessagingCenter.Unsubscribe<App, string>(this, "AuthUpdateResult");
                if (arg == "Success")
                {
                    Device.BeginInvokeOnMainThread(() => {
                        Navigation.PopModalAsync();
                    });
                    
                    // The retry is not awaited and reuses the artist and artistManager fields set
                    // by the original tap.
                    StartAddArtistProcess();
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() => {
                        Navigation.PopModalAsync();
                    });
                }
            });
        }
    }
}
