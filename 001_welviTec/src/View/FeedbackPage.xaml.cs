/*
 * Backs a feedback screen: the constructor binds a new view model and subscribes to its changes,
 * the send handler runs its send command, and a true error flag raises an alert.
 */
using System;
using System.ComponentModel;
using welviTec.Resources;
using welviTec.ViewModel;
using Xamarin.Forms;

namespace welviTec.View
{
    public partial class FeedbackPage : ContentPage
    {
        FeedbackPageViewModel vm;

        public FeedbackPage()
        {
            InitializeComponent();

            NavigationPage.SetTitleIcon(this, "dummyicon.png");

            vm = new FeedbackPageViewModel();
            BindingContext = vm;
            // Without this subscription, errors reported by the view model would never reach the
            // user.
            vm.PropertyChanged += OnViewModelPropertyChanged;
        }

        public void OnSendClicked(object o, EventArgs e)
        {
            vm.SendFeedbackCommand.Execute(null);
        }

        async void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Checks the flag too, so setting it back to false shows no alert.
            if(e.PropertyName == nameof(vm.FeedbackError) && vm.FeedbackError){
                await DisplayAlert(AppResources.Error, AppResources.FeedbackErrorMsg, AppResources.OK);
            }
        }
    }
}
