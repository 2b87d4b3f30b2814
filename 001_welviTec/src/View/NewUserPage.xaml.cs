/*
 * Polls the view model for the user configuration every five seconds once the page appears, and
 * leaves the page when that configuration reports the user is no longer new. The timer callback
 * and the property-change handler share the _continueTimer flag. Clearing it stops the polling
 * before the layout fades out and the root page is shown.
 */
using welviTec.ViewModel;
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace welviTec.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewUserPage : ContentPage
    {
        private SettingsPageViewModel vm;
        /// <summary>
        /// The change handler clears this; the timer callback then returns false, which tells
        /// Device.StartTimer to stop repeating.
        /// </summary>
        private bool _continueTimer = true;
        public NewUserPage()
        {
            InitializeComponent();
            vm = new SettingsPageViewModel();
            BindingContext = vm;
            vm.PropertyChanged += OnViewModelPropertyChanged;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // No polling starts when nothing more can load or a load is already running.
            if (vm == null || !vm.CanLoadMore || vm.IsBusy)
                return;

            Device.StartTimer(TimeSpan.FromSeconds(5), () => {

                if (_continueTimer)
                {
                    vm.GetUserConfigCommand.Execute(null);
                }
                return _continueTimer;
            });
        }

        private async void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(vm.UserConfig))
                return;

            try
            {
                // A UserConfig of NewUser == false ends polling and starts the exit.
                if (vm.UserConfig.NewUser == false)
                {
                    _continueTimer = false;
                    await FadeOutView();
                }
            }
            catch (Exception)
            {
            }
        }

        private async Task FadeOutView()
        {
            vm.UpdateTokenUserConfig(vm.UserConfig);
            await newUserStackLayout.FadeTo(0, 1000, Easing.Linear);
            // The root page is swapped on the main thread once the one-second fade completes.
            Device.BeginInvokeOnMainThread(() =>
            {
                App.FirstStart = true;
                App.Current.DisplayRootPage();
            });
        }
    }
}
