/*
 * Login screen: it hides the navigation bar, binds to a new LoginPageViewModel and, when login is
 * clicked, opens the server's external-login endpoint in a modal WebViewPage.
 */
using System;
using Xamarin.Forms;
using welviTec.ViewModel;

namespace welviTec.View
{
    public partial class LoginPage : ContentPage
    {
        LoginPageViewModel vm;

        public LoginPage()
        {
            NavigationPage.SetHasNavigationBar(this, false);
            vm = new LoginPageViewModel();
            // The binding context is set before InitializeComponent, so XAML bindings resolve
            // against the view model as they are created.
            BindingContext = vm;
            InitializeComponent();
        }

        public void OnLogInClicked(object o, EventArgs e)
        { 
            // The login address is App.base_url followed by the endpoint path and its fixed query
            // string.
            WebViewPage pageWeb = new WebViewPage(App.base_url + "/api/Account/ExternalLogin?provider=Spotify&response_type=token&client_id=YOUR_CLIENT_ID&redirect_uri=signedin://authcomplete.html");
            Navigation.PushModalAsync(pageWeb); 
        }
    }
}
