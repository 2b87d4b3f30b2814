/*
 * Code-behind for the home page, which builds its view model, uses it as the binding context and
 * hides the stats sections until data arrives. When the view model raises a property change for
 * ReleasesResultVisible or LoadError, the page either fades the sections in one after another or
 * shows an error alert. Each time the page appears it marks Home in the menu and runs the stats
 * command if the view model allows it. On first start, or for app versions from 2.14 to 2.16, it
 * also pushes an onboarding page when the local database has no user info for that onboarding key.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using Xamarin.Forms;

using welviTec.Model;
using welviTec.ViewModel;
using welviTec.Resources;
using welviTec.Data;
using Xamarin.Forms.Xaml;
using ImageCircle.Forms.Plugin.Abstractions;
using FFImageLoading;
using FFImageLoading.Transformations;
using SkiaSharp.Views.Forms;
using SkiaSharp;

namespace welviTec.View
{
    public partial class HomePage : ContentPage
    {
        #region Fields
        HomePageViewModel vm;

        int releasesSizeChangeCount, artistsSizeChangeCount;

        #endregion

        #region Methods
        public HomePage()
        {
            InitializeComponent();

            // The view model is created before it is bound and before the handler is subscribed,
            // so both refer to the same instance that OnAppearing later checks.
            vm = new HomePageViewModel();
            BindingContext = vm;

            // start animation
            releaseHeading.FadeTo(0);
            releaseTotalTextLabel.FadeTo(0);
            festivalsGrid.FadeTo(0);
            upcomingGrid.FadeTo(0);
            artistsGrid.FadeTo(0);
            festivalsBoxView.FadeTo(0);
            upcomingBoxView.FadeTo(0);
            artistsBoxView.FadeTo(0);

            // call back after viewmodel load new contents
            vm.PropertyChanged += OnViewModelPropertyChanged;

            // The returned task isn't awaited, so the constructor finishes before the database
            // lookup and any navigation push complete.
            DisplayOnboardScreen();
        }

        async Task DisplayOnboardScreen()
        {
            // First start takes precedence, so a first launch of a version from 2.14 to 2.16 only
            // checks the "FullOnboardV2" key.
            if (App.FirstStart)
            {
                // Get local user
                var userInfo = await Task.Run(() => App.Database.GetUserInfoClosureAsync("FullOnboardV2"));
                // A null result means no user info is stored under that key, which is the only
                // case that pushes the onboarding page.
                if (userInfo == null)
                {
                    await Navigation.PushAsync(new OnboardPage("FullOnboardV2"));
                }
            }
            // Check if the user launch the new version after upgrade - 2.14 to 2.16
            else if((App.Current.AppVersion >= 2.14) && (App.Current.AppVersion <= 2.16))
            {
                // Get local user
                var userInfo = await Task.Run(() => App.Database.GetUserInfoClosureAsync("OnBoardV2.14"));
                if (userInfo == null)
                {
                    await Navigation.PushAsync(new OnboardPage("OnBoardV2.14"));
                }

            }
        }

        void  OnPainting(object sender, SKPaintSurfaceEventArgs e)
        {
            var info = e.Info;

            var canvas = e.Surface.Canvas;

            canvas.Clear();

            // the circle
            using (var fillPaint = new SKPaint
            {
                IsAntialias = true,
                Style = SKPaintStyle.Fill,
                Color = Color.FromHex("#26ffffff").ToSKColor()
            })
            {
                // Coordinates use integer division. For example, a 200x120 surface gives a centre
                // at (100,60) and a radius of 100, so the circle is cut off at the top and bottom
                // when the surface is wider than it is tall.
                canvas.DrawCircle(info.Width / 2, info.Height / 2, info.Width / 2, fillPaint);
            }

            // show icon
            releasesIcon.IsVisible = true;
        }

        /// <summary>
        /// Reveal result once viewmodel update complete.
        /// </summary>
        async void OnViewModelPropertyChanged (object sender, PropertyChangedEventArgs e)
        {
            // Changes to any other property are ignored.
            if (e.PropertyName == "ReleasesResultVisible" ||
                e.PropertyName == "LoadError")
            {
                var _vm = (HomePageViewModel)sender;

                // If both flags are set, only the reveal animation runs and no alert is shown.
                if (_vm.ReleasesResultVisible)
                {
                    // The awaits order the reveal. The heading fades in over one second first. The
                    // total label then fades alongside the artists pair, and each grid fades
                    // together with its box view, giving about 1.6 seconds in all.
                    await releaseHeading.FadeTo(1, 1000, Easing.Linear);
                    releaseTotalTextLabel.FadeTo(1, 1000, Easing.Linear);

                    artistsGrid.FadeTo(1, 200, Easing.Linear);
                    await artistsBoxView.FadeTo(1, 200, Easing.Linear);

                    festivalsGrid.FadeTo(1, 200, Easing.Linear);
                    await festivalsBoxView.FadeTo(1, 200, Easing.Linear);

                    upcomingGrid.FadeTo(1, 200, Easing.Linear);
                    await upcomingBoxView.FadeTo(1, 200, Easing.Linear);
                }
                else if (_vm.LoadError)
                {
                    await DisplayAlert(AppResources.Error, AppResources.HomeErrorMsg, AppResources.OK);
                }
            }
        }

        protected override void OnAppearing()
        {
            // Each appearance, the stats command runs unless the view model is null, CanLoadMore
            // is false or IsBusy is set.
            base.OnAppearing();

            // Selected the corresponding menu
            try
            {
                // Any exception from the menu update is swallowed so the refresh checks below
                // still run.
                App.Current.UpdateMenuSelectedItem(MenuType.Home);
            }
            catch (Exception)
            {
            }

            // Check bindingcontext
            if (vm == null) return;

            // Check if can load content
            if (vm.CanLoadMore == false) return;

            // Check busy condition
            if (vm.IsBusy) return;

            // Update home data when view become visible
            vm.GetHomeStatsCommand.Execute(null);

        }

        #endregion
    }
}
