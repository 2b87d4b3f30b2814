using System.Linq;
using welviTec.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace welviTec.View
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class NoInternetPage : ContentPage
	{
        NoInternetPageViewModel vm;

        public NoInternetPage()
        {
            vm = new NoInternetPageViewModel();
            // Binding context is set before InitializeComponent, so bindings created while the
            // XAML loads already resolve against the view model.
            BindingContext = vm;

			InitializeComponent();

            Plugin.Connectivity.CrossConnectivity.Current.ConnectivityChanged += (sender, args) =>
             {
                 // Only a change to connected closes the page, and only while it is the modal
                 // shown on top; a change that leaves the device offline keeps it shown.
                 if (Plugin.Connectivity.CrossConnectivity.Current.IsConnected && App.Current.MainPage.Navigation.ModalStack.LastOrDefault() == this)
					 App.Current.MainPage.Navigation.PopModalAsync();
             };
        }
    }
}
