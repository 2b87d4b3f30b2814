/*
 * Code-behind for a help screen whose tap handlers open a modal web page, open an app store link,
 * or push the feedback and account-deletion pages. Before pushing either form page, it subscribes
 * to a message from that page's view model. When the message arrives, the handler unsubscribes,
 * pops the form and shows a success alert. On appearing, the page marks its entry in the app menu.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using welviTec.ViewModel;

namespace welviTec.View
{	
	[XamlCompilation (XamlCompilationOptions.Compile)]
	public partial class HelpPage : ContentPage
	{
        public HelpPage()
        {
            InitializeComponent();
            BindingContext = new HelpPageViewModel();
        }

        private void OnHelpTapped(object sender, EventArgs args)
        {
            var webViewPage = new WebViewPage("http://www.google.com");
            Navigation.PushModalAsync(webViewPage);
        }

        private void OnRateUsTapped(object sender, EventArgs args)
        {
            // Android opens one store link; every other platform opens the other.
            if (Device.RuntimePlatform == Device.Android)
            {
                Device.OpenUri(new System.Uri("https://play.google.com/store/apps/details?id=com.example.app"));
            }
            else
            {
                Device.OpenUri(new System.Uri("https://itunes.apple.com/gb/app/example-app/id0000000000?mt=8"));
            }
        }

		private void OnFeedbackTapped(object sender, EventArgs args)
		{
            SubscribeToFeedbackSent();
            var feedbackPage = new FeedbackPage();
			Navigation.PushAsync(feedbackPage);
		}

        private void OnDeleteAccountTapped(object sender, EventArgs args)
        {
            SubscribeToDeletionRequestSent();
            var deleteAccountPage = new DeleteAccountPage();
            Navigation.PushAsync(deleteAccountPage);
        }

        private void SubscribeToFeedbackSent()
        {
            // Unsubscribing first keeps repeated taps from stacking several handlers, which would
            // pop and alert more than once for a single message.
            MessagingCenter.Unsubscribe<FeedbackPageViewModel>(this, "FeedbackSent");
            MessagingCenter.Subscribe<FeedbackPageViewModel>(this, "FeedbackSent", (sender) => {
                // Removing the handler inside its own callback makes it fire once per push; the
                // next tap subscribes afresh.
                MessagingCenter.Unsubscribe<FeedbackPageViewModel>(this, "FeedbackSent");
                Navigation.PopAsync();
                DisplayAlert(welviTec.Resources.AppResources.Success, welviTec.Resources.AppResources.FeedbackSuccessMsg, welviTec.Resources.AppResources.OK);
            });
        }

        private void SubscribeToDeletionRequestSent()
        {
            // This uses the same once-only pattern as the feedback subscription, keyed to the
            // deletion message.
            MessagingCenter.Unsubscribe<DeleteAccountPageViewModel>(this, "DeletionRequestSent");
            MessagingCenter.Subscribe<DeleteAccountPageViewModel>(this, "DeletionRequestSent", (sender) => {
                MessagingCenter.Unsubscribe<DeleteAccountPageViewModel>(this, "DeletionRequestSent");
                Navigation.PopAsync();
                DisplayAlert(welviTec.Resources.AppResources.DeletionRequestSuccessHeading, welviTec.Resources.AppResources.DeletionRequestSuccessMsg, welviTec.Resources.AppResources.OK);
            });
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Any exception from updating the menu selection is swallowed, so the page still
            // appears.
            try
            {
                App.Current.UpdateMenuSelectedItem(Model.MenuType.Help);
            }
            catch (Exception)
            {}
        }
	}
}
