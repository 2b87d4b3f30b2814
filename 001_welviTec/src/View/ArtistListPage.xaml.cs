/*
 * Drives the artist list screen, where tapping a row toggles that artist in or out of a selection
 * held by ArtistListPageViewModel. Tap handlers act on that selection, activating or deactivating
 * it, or they sync the user's artists, switch between the active and inactive lists, or open
 * AddArtistPage. All state is shared through the single view model. Its LoadArtistsCommand runs
 * again after each change that affects the list, and also when AddArtistPage sends
 * "RefreshArtistList". A property-changed handler shows load errors, and a SkiaSharp paint handler
 * draws a filled circle.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using welviTec.Helpers;
using welviTec.Images;
using welviTec.Model;
using welviTec.Resources;
using welviTec.ViewCells;
using welviTec.ViewModel;
using FFImageLoading;
using FFImageLoading.Forms;
using Microsoft.AppCenter.Analytics;
using Newtonsoft.Json;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace welviTec.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ArtistListPage : ContentPage
    {
        /// <summary>
        /// The page's only view model and also its BindingContext, so bound controls and the
        /// handlers below read and change the same selection, busy flag and list state.
        /// </summary>
        private ArtistListPageViewModel vm;

        public ArtistListPage()
        {
            InitializeComponent();
            // The view model is created before any handler is attached, because the tap, message
            // and property-changed handlers all use vm.
            vm = new ArtistListPageViewModel();
            this.BindingContext = vm;

            // start loading on iOS
            if (Device.RuntimePlatform == Device.iOS)
            {
                // On iOS the constructor runs the load logic of OnAppearing directly. The guards
                // there skip the load when the list already has items or the view model is busy or
                // cannot load more.
                OnAppearing();
            }

            // listen for view model property changes
            vm.PropertyChanged += OnViewModelPropertyChanged;

            // listen for tapped artist and toggle its selection
            artistListView.ItemTapped += async (sender, args) =>
            {
                // ignore if nothing is selected
                if (artistListView.SelectedItem == null)
                {
                    // A tap with no selected item does nothing, so the handler acts only on a row
                    // the list has marked selected.
                    return;
                }

                UserArtist artist = artistListView.SelectedItem as UserArtist;
                // The list's own selection is cleared at once, so which artists are chosen is
                // carried by IsSelected and the view model rather than by the ListView.
                artistListView.SelectedItem = null;

                // The view model decides the new state, and its returned bool is written back so
                // the cell shows whether the artist is now in the selection.
                artist.IsSelected = await vm.HandleSelectedArtist(artist);
            };

            // refresh whenever user has returned from add artist page
            MessagingCenter.Subscribe<AddArtistPage>(this, "RefreshArtistList", (sender) =>
            {
                // Only messages with this exact name sent by an AddArtistPage trigger the reload.
                vm.LoadArtistsCommand.Execute(null);
            });
        }

        /// <summary>
        /// Applies one bulk action to every selected artist, after a confirmation dialog whose text
        /// is singular or plural depending on how many artists are selected.
        /// </summary>
        private async void OnActivationButtonTapped(object sender, EventArgs args)
        {
            // With nothing selected, no dialog is shown and ArtistManager is never called.
            if (vm.SelectedArtistList == null || vm.SelectedArtistList.Count == 0)
            {
                return;
            }

            // extract the provider artist ids
            List<string> artistIdList = new List<string>();
            foreach (UserArtist artist in vm.SelectedArtistList)
            {
                // Only the provider ids are passed to ArtistManager, not the UserArtist objects.
                artistIdList.Add(artist.ProviderArtistId);
            }

            ArtistManager ar = new ArtistManager();

            // attempt to activate or deactivate artists
            bool answer;
            // InactiveArtists tells which list is on screen, so artists selected from the inactive
            // list can only be activated and those from the active list only deactivated.
            if (vm.InactiveArtists)
            {
                string promptTxt;
                string headingTxt;

                // One id picks the single-artist heading and prompt, and two or more pick the
                // multi-artist texts.
                if (artistIdList.Count == 1)
                {
                    headingTxt = AppResources.ActivateArtistHeadingSingle;
                    promptTxt = AppResources.ActivateArtistPromptSingle;
                }
                else
                {
                    headingTxt = AppResources.ActivateArtistHeadingMulti;
                    promptTxt = AppResources.ActivateArtistPromptMulti;
                }

                answer = await DisplayAlert(
                    headingTxt,
                    promptTxt,
                    AppResources.Yes,
                    AppResources.Cancel);

                if (answer)
                {
                    vm.IsBusy = true;

                    // update DB
                    await ar.ActivateArtist(artistIdList);

                    vm.IsBusy = false;
                }
            }
            else
            {
                string promptTxt;
                string headingTxt;

                if (artistIdList.Count == 1)
                {
                    headingTxt = AppResources.DeactivateArtistHeadingSingle;
                    promptTxt = AppResources.DeactivateArtistPromptSingle;
                }
                else
                {
                    headingTxt = AppResources.DeactivateArtistHeadingMulti;
                    promptTxt = AppResources.DeactivateArtistPromptMulti;
                }

                answer = await DisplayAlert(
                    headingTxt,
                    promptTxt,
                    AppResources.Yes,
                    AppResources.Cancel);

                if (answer)
                {
                    vm.IsBusy = true;

                    // update DB
                    await ar.DeactivateArtist(artistIdList);

                    vm.IsBusy = false;
                }
            }

            // answer holds the result of whichever dialog ran, so cancelling either one leaves the
            // selection and the list untouched.
            if (answer)
            {
                // remove all selected artists
                await vm.DeselectArtists();

                // refresh artist list
                vm.LoadArtistsCommand.Execute(null);
            }
        }

        /// <summary>
        /// Asks for confirmation, syncs through ArtistManager, then reports how the total changed
        /// compared with the count held before the sync.
        /// </summary>
        private async void OnSyncTapped(object sender, EventArgs args)
        {
            // This count is captured before the dialog and the sync, so the later difference
            // compares the old list size with TotalArtists from the response.
            int previousActiveArtistCount = vm.ArtistList.Count;

            // prompt user for action
            bool answer = await DisplayAlert(
                AppResources.SyncArtistsHeading, 
                AppResources.SyncArtistsPrompt, 
                AppResources.Yes, 
                AppResources.Cancel);
            if (answer)
            {
                ArtistManager artistManager = new ArtistManager();

                vm.IsBusy = true;

                // attempt to sync user artists
                string json = await artistManager.SyncArtists();
                
                // IsBusy is cleared as soon as SyncArtists returns, before the result is checked
                // or any message is shown.
                vm.IsBusy = false;

                // check if there was an error
                if (json == "")
                {
                    // An empty string from SyncArtists takes this branch: no reload follows, but
                    // the analytics event below is still sent.
                    await DisplayAlert(
                        AppResources.Error, 
                        AppResources.SyncArtistsErrorMsg, 
                        AppResources.OK);
                }
                else
                {
                    // convert json
                    NewUserArtistsResult ObjectAfterConversion = JsonConvert.DeserializeObject<NewUserArtistsResult>(json);

                    // get added artist count
                    int artistsAddedCount = ObjectAfterConversion.TotalArtists - previousActiveArtistCount;

                    // generate appropriate message based on number of artists in response
                    string message;
                    // With 5 artists before the sync, a TotalArtists of 7 gives 2 and the
                    // multi-added text, 5 gives 0 and the none-added text, and 4 gives -1 and the
                    // fewer-artists text.
                    if (artistsAddedCount == 1)
                    {
                        // The single-added text is formatted with the new total only, while the
                        // multi-added text gets the added count as its first argument.
                        message = String.Format(
                            AppResources.SyncArtistsSuccessMsgSingleAdded, 
                            ObjectAfterConversion.TotalArtists);
                    }
                    else if (artistsAddedCount > 1)
                    {
                        message = String.Format(
                            AppResources.SyncArtistsSuccessMsgMultiAdded, 
                            artistsAddedCount, 
                            ObjectAfterConversion.TotalArtists);
                    }
                    else if (artistsAddedCount == 0)
                    {
                        message = String.Format(
                            AppResources.SyncArtistsSuccessMsgNoneAdded, 
                            ObjectAfterConversion.TotalArtists);
                    }
                    else
                    {
                        // there are less artists after synching
                        message = String.Format(
                            AppResources.SyncArtistsSuccessMsgLessArtists, 
                            ObjectAfterConversion.TotalArtists);
                    }

                    // The reload below starts only after the user dismisses this alert.
                    await DisplayAlert(AppResources.Success, message, AppResources.OK);

                    // reload artist list
                    vm.LoadArtistsCommand.Execute(null);
                }

                // track event sync
                if (!App.IsDebugMode)
                {
                    // Outside debug mode, the sync is reported to App Center with the platform and
                    // user name, whether or not the sync returned data.
                    var properties = new Dictionary<string, string>
                    {
                        { "Platform", App.DevicePlatform },
                        { "User", App.UserName }
                    };
                    Analytics.TrackEvent("Artists Synced", properties);
                }
            }
        }

        /// <summary>
        /// Toggles between the two lists and then reloads. The add icon is visible only for the
        /// active list, and the label names the list the next tap switches to.
        /// </summary>
        private async void OnSwitchListTapped(object sender, EventArgs args)
        {
            // toggle list of artists
            if (vm.InactiveArtists)
            {
                // show active artists
                vm.InactiveArtists = false;

                // show add icon
                addIcon.IsVisible = true;

                // change switch list label to be inactive
                vm.SwitchListLabel = AppResources.ArtistListSwitchInactive;
            }
            else
            {
                // show inactive artists
                vm.InactiveArtists = true;

                // hide add icon
                addIcon.IsVisible = false;

                // change switch list label to be active
                vm.SwitchListLabel = AppResources.ArtistListSwitchActive;
            }

            vm.LoadArtistsCommand.Execute(null);
        }

        private async void OnAddArtistTapped(object sender, EventArgs args)
        {
            await Navigation.PushAsync(new AddArtistPage());
        }

        private async void OnCancelButtonTapped(object sender, EventArgs args)
        {
            // Cancel drops the current selection, and no activation or deactivation happens here.
            vm.DeselectArtists();
        }

        /// <summary>
        /// The canvas is cleared first, then one antialiased circle is drawn, centred on the
        /// surface, with a radius of half the width.
        /// </summary>
        private void OnPainting(object sender, SKPaintSurfaceEventArgs e)
        {
            SKImageInfo info = e.Info;
            SKSurface surface = e.Surface;
            SKCanvas canvas = surface.Canvas;

            canvas.Clear();

            using (SKPaint paint = new SKPaint
            {
                IsAntialias = true,
                Style = SKPaintStyle.Fill,
                Color = Color.FromHex("#7291a3").ToSKColor()
            })
            {
                // For a 100 by 60 surface the centre is (50, 30) and the radius 50, so on a
                // surface that is wider than tall the circle is cut off at top and bottom.
                canvas.DrawCircle(info.Width / 2, info.Height / 2, info.Width / 2, paint);
            }
        }

        /// <summary>
        /// Runs on every appearance but starts a load only when the view model exists, is not busy,
        /// can load more and holds no artists yet.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();

            // set artist list item as selected list if tab is tapped
            try
            {
                // Any exception from updating the menu is swallowed, so a failure there never
                // stops the load check below.
                App.Current.UpdateMenuSelectedItem(MenuType.Artists);
            }
            catch (Exception)
            {

            }
            

            if (vm == null || !vm.CanLoadMore || vm.IsBusy)
            {
                return;
            }

            // A list that already has items is kept as it is. Refreshes come instead from the
            // sync, switch, activation and RefreshArtistList paths.
            if (vm.ArtistList.Count > 0)
            {
                return;
            }

            // load artists
            vm.LoadArtistsCommand.Execute(null);
        }

        /// <summary>
        /// The error alert appears only when LoadError changes to true. Other property changes, and
        /// a reset to false, are ignored.
        /// </summary>
        private async void OnViewModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "LoadError")
            {
                if (((ArtistListPageViewModel)sender).LoadError)
                {
                    // display load error message
                    await DisplayAlert(
                        AppResources.Error, 
                        AppResources.ArtistListErrorMsg, 
                        AppResources.OK);
                }
            }
        }
    }
}
