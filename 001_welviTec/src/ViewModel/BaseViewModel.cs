/*
 * Change-notification base for the view models. Each property setter goes through SetProperty,
 * which stores the value and raises PropertyChanged only when the value differs. Subclasses call
 * OnPropertyChanged directly for properties computed from others.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace welviTec.ViewModel
{
    /// <summary>
    /// Base of every page's view model: title, icon and busy state, with change notification.
    /// </summary>
    public class BaseViewModel : INotifyPropertyChanged
    {
        string title = string.Empty;
        public string Title
        {
            get { return title; }
            set { SetProperty(ref title, value); }
        }

        string subtitle = string.Empty;
        public string Subtitle
        {
            get { return subtitle; }
            set { SetProperty(ref subtitle, value); }
        }

        string icon = null;
        public string Icon
        {
            get { return icon; }
            set { SetProperty(ref icon, value); }
        }

        bool isBusy;
        public bool IsBusy
        {
            get { return isBusy; }
            set { SetProperty(ref isBusy, value); }
        }

        /// <summary>
        /// Starts true, unlike the other flags.
        /// </summary>
        bool canLoadMore = true;
        public bool CanLoadMore
        {
            get { return canLoadMore; }
            set { SetProperty(ref canLoadMore, value); }
        }

        protected void SetProperty<T>(ref T backingStore, T value, [CallerMemberName] string propertyName = "")
        {
            // Equals handles null on either side; an equal value raises nothing.
            if (Equals(backingStore, value))
                return;

            backingStore = value;
            OnPropertyChanged(propertyName);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Public so view models can raise dependent names, as ArtistListPageViewModel does for
        /// DisplayOfflineMsg.
        /// </summary>
        public void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            // With no subscribers nothing is raised and no error occurs.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
