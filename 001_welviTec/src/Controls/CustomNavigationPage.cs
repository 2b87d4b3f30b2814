using welviTec.View;
using Xamarin.Forms;

namespace welviTec.Controls
{
    /// <summary>
    /// The app's navigation page; the App.xaml NavigationPage style does not reach subclasses, so the bar colours are set here.
    /// </summary>
    public class CustomNavigationPage : NavPage
    {
        public CustomNavigationPage(Page root) : base(root)
        {
            BarBackgroundColor = Color.FromHex("#1f2e3b");
            BarTextColor = Color.White;
        }
    }
}
