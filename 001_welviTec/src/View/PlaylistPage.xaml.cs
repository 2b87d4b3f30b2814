/*
 * Shows the user's playlist through a view model that the page creates and binds as its context.
 * Each time the page appears, a user config flag decides whether playlist info is loaded or the
 * feature is marked off. Creating a playlist needs connectivity and a confirmation, and the result
 * is reported by alert. When the view model sets LoadError to true, an error alert is shown on the
 * main thread.
 */
using System;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using welviTec.ViewModel;
using welviTec.Model;
using welviTec.Resources;
using Plugin.Connectivity;

namespace welviTec.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PlaylistPage : ContentPage
    {
        private PlaylistPageViewModel vm;

        public PlaylistPage()
        {
            InitializeComponent();
            vm = new PlaylistPageViewModel();
            BindingContext = vm;
			// This subscription lets load failures flagged by the view model surface as alerts.
			vm.PropertyChanged += OnViewModelPropertyChanged;
        }

		public async void OnCreateNewClicked(object o, EventArgs e)
        {
			// Returns before any prompt when offline, so no creation request is made.
			if (!CrossConnectivity.Current.IsConnected)
			{
				await DisplayAlert(AppResources.Error, AppResources.InsufficientBandwidthErr, AppResources.OK);
				return;
			}

			bool action;

			// PlaylistOk only picks the prompt wording, existing versus missing playlist; both
			// prompts confirm with Yes.
			if (vm.PlaylistOk)
			{
				action = await DisplayAlert(AppResources.PlaylistCreatePromptHeading, 
											AppResources.PlaylistCreatePromptExists, 
											AppResources.Yes,
											AppResources.Cancel);
			} else {
				action = await DisplayAlert(AppResources.PlaylistCreatePromptHeading,
											AppResources.PlaylistCreatePromptNotExists,
											AppResources.Yes,
											AppResources.Cancel);
			}

			if (action) 
			{
                var success = await vm.CreateNewPlaylist();

                if (success)
				{
					await DisplayAlert(AppResources.Success, 
									   AppResources.PlaylistCreateSuccessMsg,
									   AppResources.OK);
				} else {
				    await DisplayAlert(AppResources.Error,
								       AppResources.PlaylistCreateErrorMsg,
									   AppResources.OK);
                }
            }
        }

        private async void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
				if (e.PropertyName == "LoadError")
				{
					var viewmodel = (PlaylistPageViewModel)sender;
					if (viewmodel.LoadError == true)
					{
						// PropertyChanged may arrive off the UI thread, and alerts must be shown
						// on the main thread.
						Device.BeginInvokeOnMainThread(async () =>
						{
							await DisplayAlert(AppResources.Error, 
											   AppResources.PlaylistErrorMsg, 
											   AppResources.OK);
						});
					}
				}
		}

		private async void OnGoToSettingsTapped(object sender, EventArgs args)
		{
            App.Current.DisplaySettingsPage();
        }


        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Reloads on every appearance while enabled; otherwise it clears the loaded state so
            // the page shows the feature as off.
            if (App.Current.Token.user_config.AddToPlaylist == true)
            {
                vm.PlaylistConfigOff = false;
				vm.GetPlaylistInfoCommand.Execute(null);
            }
            else
            {
                vm.PlaylistInfoLoaded = false;
                vm.PlaylistConfigOff = true;
            }

            try
			{
				// Failures while highlighting the menu item are swallowed so they cannot interrupt
				// the page appearing.
				App.Current.UpdateMenuSelectedItem(MenuType.Playlist);
			} catch (Exception) { }
        }
    }
}
