/*
 * Tracks network state for the login page: IsConnected is read at construction and refreshed on
 * every ConnectivityChanged event. DisplayOfflineMsg is its inverse and is notified together with
 * it. The class also supplies fixed image names for the logo and the offline icon.
 */
using System;
using Plugin.Connectivity;
using Xamarin.Forms;

namespace welviTec.ViewModel
{
    public class LoginPageViewModel : BaseViewModel
    {
        bool _isConnected;

        public bool IsConnected
        {
            get => _isConnected;
            set
            {
                if (_isConnected == value)
                    return;

                _isConnected = value;
                OnPropertyChanged(nameof(IsConnected));
                OnPropertyChanged(nameof(DisplayOfflineMsg));
            }
        }

        public bool DisplayOfflineMsg
        {
            // This has no field, so the IsConnected setter raises its notice and keeps the offline
            // message in step.
            get => !IsConnected;
        }

        public LoginPageViewModel()
        {
            IsConnected = CrossConnectivity.Current.IsConnected;
            CrossConnectivity.Current.ConnectivityChanged += HandleConnectionEvent;
        }

        private void HandleConnectionEvent(object sender, EventArgs a)
        {
            IsConnected = CrossConnectivity.Current.IsConnected;
        }

        public string LogoPath
        {
            get { return "welviTec.Images.fulllogo.svg"; }
        }

        public string NoInternetIconPath
        {
            get { return "welviTec.Images.nointernet.svg"; }
        }
    }
}
