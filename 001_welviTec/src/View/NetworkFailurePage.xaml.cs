/*
 * Code-behind for a page whose content is defined in XAML compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Microsoft.AppCenter.Analytics;

namespace welviTec.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NetworkFailurePage : ContentPage
    {
        public NetworkFailurePage()
        {
            // Builds the XAML-declared controls; without this call the page stays empty.
            InitializeComponent();
        }
    }
}
