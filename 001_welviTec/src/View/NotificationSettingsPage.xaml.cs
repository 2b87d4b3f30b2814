/*
 * Shows a notification settings page that creates its own view model, binds to it, and listens for
 * its change events. An alert appears only when the view model announces that an update succeeded
 * or failed.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace welviTec.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NotificationSettingsPage : ContentPage
    {
        private ViewModel.NotificationSettingsPageViewModel vm;

        public NotificationSettingsPage()
        {
            InitializeComponent();

            vm = new ViewModel.NotificationSettingsPageViewModel();
            BindingContext = vm;
            vm.PropertyChanged += OnViewModelPropertyChanged;
        }
        
        private async void OnViewModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Other property changes pass through ordinary binding, so they return early and show
            // no alert.
            if (e.PropertyName != "SettingsUpdated" && e.PropertyName != "UpdateError")
            {
                return;
            }
            ViewModel.NotificationSettingsPageViewModel senderModel = (ViewModel.NotificationSettingsPageViewModel)sender;
            // The flag must be true as well as named, so resetting it to false raises the event
            // without an alert.
            if (e.PropertyName == "SettingsUpdated" && senderModel.SettingsUpdated)
            {
                await DisplayAlert(welviTec.Resources.AppResources.Success, welviTec.Resources.AppResources.NotificationSettingsUpdateSuccessMsg, welviTec.Resources.AppResources.OK);
            }
            else if (e.PropertyName == "UpdateError" && senderModel.UpdateError)
            {
                await DisplayAlert(welviTec.Resources.AppResources.Error, welviTec.Resources.AppResources.NotificationSettingsUpdateErrorMsg, welviTec.Resources.AppResources.OK);
            }
        }

        protected override void OnAppearing()
        {
            // Only the base behaviour runs, so returning to the page does not reload the settings.
            base.OnAppearing();
        }
    }
}
