using System;
using Xamarin.Forms;
using welviTec.Model;
using welviTec.ExtendedUI;
using welviTec.ViewModel;
using welviTec.Resources;
using welviTec.Images;
using welviTec.Helpers;
using Plugin.Share;
using Xamarin.Forms.Xaml;
using welviTec.CustomRenderers;
using Plugin.Connectivity;

namespace welviTec.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PlaylistPage : ContentPage
    {
        public PlaylistPage()
        {
            InitializeComponent();

            Title = AppResources.YourPlaylist;
            // Sets the same background as the XAML value #1f2e3b, written as RGB.
            this.SetValue(BackgroundColorProperty, Color.FromRgba(31, 46, 59, 255));
        }

        public void OnCreateNewClicked(object sender, EventArgs e)
        {
            if(!CrossConnectivity.Current.IsConnected)
            {
                // When offline, publishes an error message instead of opening the create view, so
                // no navigation happens without a connection.
                CommunicationHub.Publish(GlobalSetting.Instance.SendJsonMsgs, new JsonMessages() { Error = AppResources.InsufficientBandwidthErr });
                return;
            }

            // The single true argument is passed through to the PlaylistCreateView content change.
            var parameters = new object[] { true };
            CommunicationHub.Publish(GlobalSetting.Instance.ChangeContentView, CommunicationHub.TopicIndex.PlaylistCreateView.ToString(), parameters);
        }

        public void OnGoToSettingsTapped(object sender, EventArgs e)
        {
            Navigation.NavigateToSettings();
        }
    }
}
