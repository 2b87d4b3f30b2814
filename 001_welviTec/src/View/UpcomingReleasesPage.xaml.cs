/*
 * Builds the upcoming-releases screen around a view model that it creates, binds and listens to.
 * When the page appears, it marks its menu entry and starts a load only if the list is still empty
 * and idle. A load error reported by the view model shows an alert. Tapped rows are deselected at
 * once.
 */
using welviTec.Model;
using welviTec.Resources;
using System;
using System.ComponentModel;
using welviTec.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace welviTec.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UpcomingReleasesPage : ContentPage
    {
        UpcomingReleasesPageViewModel vm;

        public UpcomingReleasesPage ()
        {
            InitializeComponent();

            this.vm = new UpcomingReleasesPageViewModel();
            BindingContext = this.vm;
            vm.PropertyChanged += OnViewModelPropertyChanged;

            releaseGroupListView.ItemTapped += async (sender, args) =>
            {
                // Clearing the selection below changes SelectedItem again, so a null selection is
                // ignored here.
                if (releaseGroupListView.SelectedItem == null)
                    return;

                releaseGroupListView.SelectedItem = null;
            };
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            try
            {
                (Application.Current as App).UpdateMenuSelectedItem(MenuType.UpcomingReleases);
            }
            catch (Exception ex) { };

            // Loading is skipped when items are already present, a load is running, or nothing
            // more can be loaded, so returning to the page does not reload.
            if (vm == null || !vm.CanLoadMore || vm.IsBusy || vm.ReleaseGroupList.Count > 0)
                return;

            vm.LoadUpcomingReleasesCommand.Execute(null);
        }

        async void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The alert appears only when LoadError changes to true. Resetting it to false shows
            // nothing.
            if (e.PropertyName == "LoadError" && ((UpcomingReleasesPageViewModel)sender).LoadError)
                await DisplayAlert(AppResources.Error, AppResources.UpcomingReleasesErrorMsg, AppResources.OK);
        }
    }
}
