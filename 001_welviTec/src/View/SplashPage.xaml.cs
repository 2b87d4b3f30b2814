using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace welviTec.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SplashPage : ContentPage
    {
        public SplashPage()
        {
            InitializeComponent();
            // The image is hidden as soon as the page is built so it is transparent before the
            // fade-in in OnAppearing.
            splashbackgr.Opacity = 0;
        }


        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // async void because it overrides a void method; the page background stays visible
            // while the image fades in over five seconds.
            await splashbackgr.FadeTo(1, 5000, Easing.Linear);
        }
    }
}
