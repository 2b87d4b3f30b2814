/*
 * Shows a list of festival chart results with a collapsible filter panel, and wires list taps,
 * pickers and the artist search entry to a FestivalChartPageViewModel that holds the filter values
 * and runs the search, filter and load commands. The view model is created and made the binding
 * context in the constructor, and the page itself only toggles which filter controls and remove
 * icons are visible. Tapping a festival pushes a FestivalPage, and the view model can scroll the
 * list through a MessagingCenter message. On appearing, the list is taken from App.Festivals when
 * that already has items, or loaded through the view model otherwise.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using welviTec.Controls;
using welviTec.Images;
using welviTec.Model;
using welviTec.ViewModel;
using Microsoft.AppCenter.Analytics;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace welviTec.View
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class FestivalChartPage : ContentPage
	{
        /// <summary>
        /// Every handler reads filter state and commands from this instance.
        /// </summary>
        private FestivalChartPageViewModel vm;
        private bool filterVisible;

		public FestivalChartPage ()
		{
			InitializeComponent ();
            festivalsListView.ItemTemplate = new DataTemplate(LoadDataTemplate);
            filterArtistResultListView.ItemTemplate = CreateArtistResultItemTemplate();
            vm = new FestivalChartPageViewModel();
            BindingContext = vm;
            // Reads SelectedItem rather than the event argument, and clears it after navigating so
            // the row does not stay selected when the user comes back.
            festivalsListView.ItemTapped += (object sender, ItemTappedEventArgs args) =>
            {
                if (festivalsListView.SelectedItem == null)
                    return;
                FestivalChartResult item = festivalsListView.SelectedItem as FestivalChartResult;
                Navigation.PushAsync(new FestivalPage(item));
                festivalsListView.SelectedItem = null;
            };
            filterArtistResultListView.ItemTapped += (object sender, ItemTappedEventArgs args) =>
            {
                if (filterArtistResultListView.SelectedItem == null)
                    return;
                // Choosing an artist swaps the search entry and result list for the chosen-artist
                // display and its remove icon; OnFilterArtistRemoveIconTapped reverses these four
                // visibility changes.
                vm.FilterArtist = filterArtistResultListView.SelectedItem as Artist;
                artistSearchEntry.IsVisible = false;
                filterArtistResultListView.IsVisible = false;
                filterArtistStack.IsVisible = true;
                filterArtistRemoveIcon.IsVisible = true;
                filterArtistResultListView.SelectedItem = null;
            };
            // Pressing return starts the artist search only when the view model is not busy, so
            // repeated presses do not start overlapping searches.
            artistSearchEntry.Completed += (s, e) =>
            {
                if (vm.IsBusy)
                    return;
                vm.SearchArtistsCommand.Execute(null);
            };
            dateAddedPicker.SelectedIndexChanged += (s, e) => 
            { 
                OnDateAddedPickerSelectedIndexChanged(s, e);
            };
            countryPicker.SelectedIndexChanged += (s, e) => 
            { 
                OnCountryPickerSelectedIndexChanged(s, e);
            };
            // Both date pickers share one handler, so a single remove icon stands for the whole
            // date range.
            fromPicker.SelectedIndexChanged += (s, e) =>
            { 
                OnDatePickerSelectedIndexChanged(s, e);
            };
            toPicker.SelectedIndexChanged += (s, e) =>
            { 
                OnDatePickerSelectedIndexChanged(s, e);
            };
            // The view model sends the item to scroll to; the list jumps to it without animation
            // and places it at the top.
            MessagingCenter.Subscribe<FestivalChartPageViewModel, FestivalChartResult>(this, "ScrollFestivalChartToTop", (sender, arg) =>
            {
                festivalsListView.ScrollTo(arg, ScrollToPosition.Start, false);
            });
        }

        private void OnDatePickerSelectedIndexChanged(object sender, EventArgs e)
        {
            // SelectedIndex is -1 when nothing is chosen, so the remove icon only appears once a
            // real value is picked.
            if ((sender as Picker).SelectedIndex != -1)
                filterDateRemoveIcon.IsVisible = true;
        }

        private void OnDateAddedPickerSelectedIndexChanged(object sender, EventArgs e)
        {
            if ((sender as Picker).SelectedIndex != -1)
                filterDateAddedRemoveIcon.IsVisible = true;
        }

        private void OnCountryPickerSelectedIndexChanged(object sender, EventArgs e)
        {
            if ((sender as Picker).SelectedIndex != -1)
                filterCountryRemoveIcon.IsVisible = true;
        }

        private async void OnFilterTapped(object sender, EventArgs args)
        {
            Device.BeginInvokeOnMainThread(ShowFilterRow);
        }

        private void ShowFilterRow()
        {
            // Grows the filter row from its current height to 420 over 200 ms in 16 ms steps; the
            // filter grid is made visible only when the animation finishes.
            Animation height = new Animation(d => filterRow.Height = new GridLength(d), filterRow.Height.Value, 420, Easing.Linear, finished: () => height = null);
            height.Commit(this, "the animation", 16, 200, Easing.Linear, (v, c) => filterGrid.IsVisible = true);
        }

        private void HideFilterRow()
        {
            // Shrinks the row to zero over 250 ms under the same animation name as ShowFilterRow,
            // so committing it replaces an opening animation that is still running.
            Animation height = new Animation(d => filterRow.Height = new GridLength(d), filterRow.Height.Value, 0, Easing.Linear, finished: () => height = null);
            height.Commit(this, "the animation", 16, 250);
            filterGrid.IsVisible = false;
        }

        private async void OnFilterButtonTapped(object sender, EventArgs args)
        {
            // Ignored while the view model is busy; otherwise the filter runs and the panel
            // collapses.
            if (vm.IsBusy)
                return;
            vm.FilterFestivalsCommand.Execute(null);
            HideFilterRow();
        }

        private async void OnFilterCountryRemoveIconTapped(object sender, EventArgs args)
        {
            // Each remove icon resets one filter in the view model and then hides itself.
            vm.ResetFilterCountry();
            filterCountryRemoveIcon.IsVisible = false;
        }

       private async void OnFilterDateRemoveIconTapped(object sender, EventArgs args)
        {
            vm.ResetFilterDates();
            filterDateRemoveIcon.IsVisible = false;
        }

        private async void OnFilterArtistRemoveIconTapped(object sender, EventArgs args)
        {
            vm.ResetFilterArtist();
            filterArtistStack.IsVisible = false;
            filterArtistRemoveIcon.IsVisible = false;
            artistSearchEntry.IsVisible = true;
            filterArtistResultListView.IsVisible = true;
        }

        private async void OnFilterDateAddedRemoveIconTapped(object sender, EventArgs args)
        {
            vm.ResetFilterDateAdded();
            filterDateAddedRemoveIcon.IsVisible = false;
        }

        /// <summary>
        /// Fills a red circle centred on the surface with a radius of half its width; on a 40 by 40
        /// surface that is centre (20, 20), radius 20, touching all four edges.
        /// </summary>
        void OnPainting(object sender, SKPaintSurfaceEventArgs e)
        {
            // Get the info
            SKImageInfo info = e.Info;
            // Get the Skia Canvas Object
            SKCanvas canvas = e.Surface.Canvas;

            // Clear Canvas
            canvas.Clear();

            // Setup Paint
            using (SKPaint paint = new SKPaint
            {
                IsAntialias = true,
                Style = SKPaintStyle.Fill,
                Color = Color.FromHex("#dc0000").ToSKColor()
            })
            {
                // Draw Circle
                canvas.DrawCircle(info.Width / 2,
                    info.Height / 2,
                    info.Width / 2,
                    paint);
            }
        }

		protected override async void OnAppearing()
        {
            base.OnAppearing();
            try
            {
                // A failure here is swallowed so it cannot stop the festival load below.
                App.Current.UpdateMenuSelectedItem(MenuType.Festivals);
            }
            catch (Exception)
            {
            }
            // Nothing is loaded when the view model reports no more to load, is busy, or already
            // holds festivals.
            if (vm == null || vm.CanLoadMore == false || vm.IsBusy || vm.Festivals.Count > 0)
                return;

            // While the app-wide fetch is still running, the page only shows itself as busy
            // instead of starting a second fetch.
            if (App.FestivalsBusy)
            {
                vm.IsBusy = true;
                return;
            }
            
            // Reuses the app-level list when it has items, otherwise asks the view model to load.
            if (App.Festivals == null || App.Festivals.Count == 0)
            {
                vm.LoadFestivalsCommand.Execute(null);
            }
            else
            {
                vm.Festivals = App.Festivals;
                // ProcessFestivalList runs on the main thread, as it changes the bound lists.
                await vm.ProcessFestivalList();
            }
            // The view event is sent only outside debug mode, tagged with platform and user name.
            if (!App.IsDebugMode)
                Analytics.TrackEvent("Festivals Viewed", new Dictionary<string, string> { { "Platform", App.DevicePlatform }, { "User", App.UserName } });
        }
    }
}
