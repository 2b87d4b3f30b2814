using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using welviTec.Model;
using welviTec.ViewModel;
using System.Resources;


namespace welviTec.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsPage : ContentPage
    {
        public SettingsPage()
        {
            InitializeComponent();
        }
    }
}
