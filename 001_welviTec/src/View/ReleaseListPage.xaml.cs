/*
 * Shows a list of releases from a view model and loads it on first appearance. Tapping an item
 * opens a release page. When that page sends "CloseReleasePage", the list reloads and the page is
 * popped. A load error reported by the view model raises an alert.
 */
using System;
using Xamarin.Forms;
using welviTec.Model;
using welviTec.ViewModel;
using SkiaSharp.Views.Forms;
using SkiaSharp;
using welviTec.Resources;

namespace welviTec.View
{
    public partial class ReleaseListPage : ContentPage
    {
        ReleaseListPageViewModel vm;

        public ReleaseListPage()
        {
            InitializeComponent();
            vm = new ReleaseListPageViewModel();
            BindingContext = vm;
            vm.PropertyChanged += OnViewModelPropertyChanged;

            releaseListView.ItemTapped += (sender, args) =>
            {
                if (releaseListView.SelectedItem == null)
                    return;

                var currentItem = releaseListView.SelectedItem as Release;

                Navigation.PushAsync(new ReleasePage(currentItem));

                // Clearing the selection after navigating means a tap with no selection is ignored
                // by the check above.
                releaseListView.SelectedItem = null;
            };

            MessagingCenter.Subscribe<ReleasePage, string>(this, "CloseReleasePage", (sender, arg) =>
            {
                vm.LoadReleasesCommand.Execute(null);
                Navigation.PopAsync();
            });

        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            try
            {
                App.Current.UpdateMenuSelectedItem(MenuType.Releases);
            }
            catch
            {
            }

            // Skips loading when groups are already present, a load is running, or nothing more
            // can be loaded, so returning to the page does not reload.
            if (vm == null || !vm.CanLoadMore || vm.IsBusy || vm.GroupedReleaseList.Count > 0)
                return;

            vm.LoadReleasesCommand.Execute(null);
        }


        async void OnViewModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // The alert shows only when LoadError changes to true, not when it is cleared.
            if (e.PropertyName == "LoadError")
            {
                ReleaseListPageViewModel viewModel = (ReleaseListPageViewModel)sender;
                if (viewModel.LoadError)
                {
                    await DisplayAlert(AppResources.Error,
                                       AppResources.ReleaseListErrorMsg,
                                       AppResources.OK);
                }
            }
        }

        private async void CloseInfoBarTapped()
        {
            infoBar.IsVisible = false;
        }
        

    }

}
