using Xamarin.Forms;

namespace welviTec.View
{
    /// <summary>
    /// Menu target that logs the user out as soon as it is shown.
    /// </summary>
    public class LogoutPage : ContentPage
    {
        protected override void OnAppearing()
        {
            base.OnAppearing();
            App.Current.LogoutUser();
        }
    }
}
