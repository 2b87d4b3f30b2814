/*
 * Gets releases through ReleaseManager and groups them by the calendar day they were added. Days
 * are ordered newest first, and releases within a day newest first, published as
 * GroupedReleaseList. When a load ends with no results while the device is offline, it subscribes
 * to connectivity changes, reloads once the connection is back, and then unsubscribes. An info bar
 * stays visible until the user closes it. The closure is stored in the local database under a
 * fixed name, so the bar stays hidden on later visits.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Plugin.Connectivity;
using welviTec.Model;
using welviTec.Resources;
using Xamarin.Forms;

namespace welviTec.ViewModel
{
    /// <summary>
    /// New releases of the user's artists, grouped by the day they were added, newest first.
    /// </summary>
    public class ReleaseListPageViewModel : BaseViewModel
    {
        /// <summary>
        /// The name of the closure record that decides whether the info bar is shown.
        /// </summary>
        const string InfoBarName = "ReleasesUnwantedInfo";

        public ReleaseListPageViewModel()
        {
            IsConnected = CrossConnectivity.Current.IsConnected;
            GroupedReleaseList = new ObservableCollection<GroupedRelease>();
            // DisplayInfoBar is async void and not awaited, so InfoBarVisible is set some time
            // after construction.
            DisplayInfoBar();
        }

        public string NoInternetIconPath { get { return "welviTec.Images.nointernet.svg"; } }

        bool _isConnected;
        public bool IsConnected
        {
            get { return _isConnected; }
            set
            {
                if (_isConnected == value)
                    return;
                _isConnected = value;
                OnPropertyChanged(nameof(IsConnected));
                OnPropertyChanged(nameof(DisplayOfflineMsg));
            }
        }

        public bool DisplayOfflineMsg { get { return !IsConnected; } }

        bool _noResults;
        public bool NoResults
        {
            get { return _noResults; }
            set
            {
                if (_noResults == value)
                    return;
                _noResults = value;
                OnPropertyChanged(nameof(NoResults));
                // Subscribes only for an empty result while offline. Removing before adding keeps
                // a single subscription even if this runs more than once, because removing a
                // handler that is not attached has no effect.
                if (value && !CrossConnectivity.Current.IsConnected)
                {
                    CrossConnectivity.Current.ConnectivityChanged -= HandleConnectionEvent;
                    CrossConnectivity.Current.ConnectivityChanged += HandleConnectionEvent;
                }
            }
        }

        bool _loadError;
        public bool LoadError
        {
            get { return _loadError; }
            set
            {
                if (_loadError == value)
                    return;
                _loadError = value;
                OnPropertyChanged(nameof(LoadError));
            }
        }

        ObservableCollection<GroupedRelease> _groupedReleaseList;
        public ObservableCollection<GroupedRelease> GroupedReleaseList
        {
            get { return _groupedReleaseList; }
            set
            {
                if (Equals(_groupedReleaseList, value))
                    return;
                _groupedReleaseList = value;
                OnPropertyChanged(nameof(GroupedReleaseList));
            }
        }

        bool _infoBarVisible;
        public bool InfoBarVisible
        {
            get { return _infoBarVisible; }
            set
            {
                if (_infoBarVisible == value)
                    return;
                _infoBarVisible = value;
                OnPropertyChanged(nameof(InfoBarVisible));
            }
        }

        public async void DisplayInfoBar()
        {
            var info = await Task.Run(() => App.Database.GetUserInfoClosureAsync(InfoBarName));
            // No closure record means the user has never closed the bar.
            InfoBarVisible = info == null;
        }

        Command closeInfoBarCommand;
        public Command CloseInfoBarCommand
        {
            get { return closeInfoBarCommand ?? (closeInfoBarCommand = new Command(async () => await ExecuteCloseInfoBarCommand())); }
        }

        public async Task ExecuteCloseInfoBarCommand()
        {
            InfoBarVisible = false;
            // Checked again so that a second record is not inserted when one already exists.
            var info = await Task.Run(() => App.Database.GetUserInfoClosureAsync(InfoBarName));
            if (info == null)
                await App.Database.InsertUserInfoClosureAsync(new UserInfoClosure { Name = InfoBarName, DateClosed = DateTime.Now });
        }

        Command loadReleasesCommand;
        public Command LoadReleasesCommand
        {
            // The can-execute check reads IsBusy, which the command does not observe, so
            // ChangeCanExecute is called whenever IsBusy changes.
            get { return loadReleasesCommand ?? (loadReleasesCommand = new Command(async () => await ExecuteLoadReleasesCommand(), () => !IsBusy)); }
        }

        public async Task ExecuteLoadReleasesCommand()
        {
            if (IsBusy)
                return;
            IsBusy = true;
            // Reset so that a later change to true runs the setter's subscription logic again.
            NoResults = false;
            LoadReleasesCommand.ChangeCanExecute();
            LoadError = false;
            try
            {
                List<Release> releases = await new ReleaseManager().GetReleases();
                var groups = new ObservableCollection<GroupedRelease>();
                // Example: releases added at 09:00 and 18:00 today and one yesterday give two
                // groups: today's, with 18:00 before 09:00, then yesterday's.
                foreach (var day in releases.GroupBy(r => r.DateAdded.Date).OrderByDescending(g => g.Key))
                {
                    bool isToday = day.Key == DateTime.Today;
                    // The header is the localized "today" text for today, otherwise the current
                    // culture's long date ("D"). The short date ("d") is the second argument.
                    var group = new GroupedRelease(isToday ? AppResources.Today : day.Key.ToString("D"), day.Key.ToString("d"), isToday);
                    group.AddRange(day.OrderByDescending(r => r.DateAdded));
                    groups.Add(group);
                }
                GroupedReleaseList = groups;
            }
            catch
            {
                // The error is shown only when online; an offline failure relies on the offline
                // message instead.
                LoadError = CrossConnectivity.Current.IsConnected;
            }
            IsBusy = false;
            LoadReleasesCommand.ChangeCanExecute();
            // Counts the current list, which a failed load leaves as it was, so earlier results
            // keep NoResults false.
            NoResults = GroupedReleaseList.Count == 0;
        }

        /// <summary>
        /// An async void event handler; exceptions from the load are caught inside
        /// ExecuteLoadReleasesCommand.
        /// </summary>
        async void HandleConnectionEvent(object sender, EventArgs args)
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                await ExecuteLoadReleasesCommand();
                // Besides the constructor, only this handler updates IsConnected, which clears the
                // offline message after the reload.
                IsConnected = CrossConnectivity.Current.IsConnected;
                // Unsubscribes once back online; a later empty result while offline subscribes
                // again through NoResults.
                CrossConnectivity.Current.ConnectivityChanged -= HandleConnectionEvent;
            }
        }
    }
}
