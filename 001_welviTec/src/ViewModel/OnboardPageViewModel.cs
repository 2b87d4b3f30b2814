/*
 * Builds the three fixed slides of the onboarding carousel from localized titles and texts and
 * embedded SVG images. The constructor that takes a name also stores a UserInfoClosure with that
 * name and the current time. The record is written when the view model is created, not when the
 * tour is dismissed.
 */
using System;
using System.Collections.ObjectModel;
using welviTec.Model;
using welviTec.Resources;

namespace welviTec.ViewModel
{
    /// <summary>
    /// Onboarding carousel. A named tour records its closure so it is shown only once.
    /// </summary>
    public class OnboardPageViewModel : BaseViewModel
    {
        public OnboardPageViewModel()
        {
            CarouselDataSource = new ObservableCollection<CarouselData>
            {
                Slide(AppResources.NewReleases, AppResources.OnboardReleasesText, "menunew.svg"),
                Slide(AppResources.UpcomingReleases, AppResources.OnboardUpcomingText, "menucalendar.svg"),
                Slide(AppResources.YourTopFestivals, AppResources.OnboardFestivalsText, "menufestivals.svg")
            };
        }

        public OnboardPageViewModel(string onboardTypeName) : this()
        {
            // Not awaited, so construction goes on while the insert runs, and its outcome is not
            // observed here.
            App.Database.InsertUserInfoClosureAsync(new UserInfoClosure { Name = onboardTypeName, DateClosed = DateTime.Now });
        }

        public bool HasNavigationBar { get { return false; } }

        int _position;
        public int Position
        {
            get { return _position; }
            set { SetProperty(ref _position, value); }
        }

        public ObservableCollection<CarouselData> CarouselDataSource { get; }

        static CarouselData Slide(string title, string text, string image)
        {
            // Image file names are prefixed with the embedded resource path; for example,
            // "menunew.svg" becomes "welviTec.Images.menunew.svg". Every slide image is 80 by 80.
            return new CarouselData { Title = title, Text = text, ImagePath = "welviTec.Images." + image, ImageWidth = 80, ImageHeight = 80 };
        }
    }
}
