/*
 * Loads a festival chart from a web API, or takes the app-wide list when another component sends a
 * reload message, and prepares it for a bindable page. Festivals are ranked by artist count, and
 * ties share a position. One position snapshot per calendar day is stored in the local database,
 * and each festival gets a position change and a "new" flag from it. A load runs
 * ExecuteLoadFestivalsCommand, then ProcessFestivalList, which runs SetUpFilterOptions,
 * SetCurrentPositions, SaveFestivalPositionsInDb and SetPositionChanges in that order. The artist,
 * month range, country and date-added filters copy Festivals into FestivalsDisplayList, and IsBusy
 * blocks the three commands while one runs. If the list comes back empty while offline, a
 * connectivity handler reloads once the device is online again.
 */
using System;
using Xamarin.Forms;
using System.Threading.Tasks;
using System.Collections.Generic;
using welviTec.Model;
using Newtonsoft.Json;
using System.Collections.ObjectModel;
using System.Net.Http;
using System.Linq;
using Plugin.Connectivity;
using Plugin.Connectivity.Abstractions;
using Microsoft.AppCenter.Analytics;
using welviTec.Core;

namespace welviTec.ViewModel
{
	public class FestivalChartPageViewModel : BaseViewModel
	{
		bool _isConnected;
		public string NoInternetIconPath => "welviTec.Images.nointernet.svg";

		public bool IsConnected
		{
			get { return _isConnected; }
			set
			{
				if (_isConnected == value)
					return;

				_isConnected = value;
				OnPropertyChanged("IsConnected");
				// DisplayOfflineMsg is computed from IsConnected and has no setter, so its change
				// has to be raised here.
				OnPropertyChanged("DisplayOfflineMsg");
			}
		}

		public bool DisplayOfflineMsg
		{
			get { return !IsConnected; }
		}

		bool _noResults;
		public bool NoResults
		{
			get { return _noResults; }
			set
			{
				if (_noResults == value)
					return;

				_noResults = value;
				OnPropertyChanged("NoResults");

				// The subscription is added only when NoResults changes to true while offline.
				// HandleConnectionEvent removes it again after a successful reconnect.
				if (value == true && !CrossConnectivity.Current.IsConnected)
				{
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
				OnPropertyChanged("LoadError");
			}
		}

		bool _positionChangesLoaded;
		public bool PositionChangesLoaded
		{
			get { return _positionChangesLoaded; }
			set
			{
				if (_positionChangesLoaded == value)
					return;

				_positionChangesLoaded = value;
				OnPropertyChanged("PositionChangesLoaded");
			}
		}

		/// <summary>
		/// Shows a count of zero until the first list has been processed.
		/// </summary>
		string _festivalCountHeading = string.Format(Resources.AppResources.FestivalCountHeading, 0);
		public string FestivalCountHeading
		{
			get { return _festivalCountHeading; }
			set
			{
				if (string.Equals(_festivalCountHeading, value, StringComparison.Ordinal))
					return;

				_festivalCountHeading = value;
				OnPropertyChanged("FestivalCountHeading");
			}
		}

		int _newFestivalCount;
		public int NewFestivalCount
		{
			get { return _newFestivalCount; }
			set
			{
				if (_newFestivalCount == value)
					return;

				_newFestivalCount = value;
				OnPropertyChanged("NewFestivalCount");


				// Compared with the full Festivals list, not the displayed one. With 40 festivals
				// and 3 new ones the badge shows, but with 40 of 40 new, as on a first ever load,
				// it stays hidden.
				if(value > 0 && value != Festivals.Count)
				{
					NewFestivalCountVisible = true;
				} else
				{
					NewFestivalCountVisible = false;
				}
			}
		}

		bool _newFestivalCountVisible;
		public bool NewFestivalCountVisible
		{
			get { return _newFestivalCountVisible; }
			set
			{
				if (_newFestivalCountVisible == value)
					return;

				_newFestivalCountVisible = value;
				OnPropertyChanged("NewFestivalCountVisible");
			}
		}

		int _filterCount;
		public int FilterCount
		{
			get { return _filterCount; }
			set
			{
				if (_filterCount == value)
					return;

				_filterCount = value;
				OnPropertyChanged("FilterCount");

				if (value > 0)
				{
					FilterCountVisible = true;
				}
				else
				{
					FilterCountVisible = false;
				}
			}
		}

		private bool _filterCountVisible;
		public bool FilterCountVisible
		{
			get { return _filterCountVisible; }
			set
			{
				if (_filterCountVisible == value)
					return;

				_filterCountVisible = value;
				OnPropertyChanged("FilterCountVisible");
			}
		}

		/// <summary>
		/// Holds the full list from the last load. FestivalsDisplayList is either this same
		/// instance or a filtered copy of it.
		/// </summary>
		ObservableCollection<FestivalChartResult> _festivals;
		public ObservableCollection<FestivalChartResult> Festivals
		{
			get { return _festivals; }
			set
			{
				if (object.Equals(_festivals, value))
					return;

				_festivals = value;
				OnPropertyChanged("Festivals");
			}
		}

		ObservableCollection<FestivalChartResult> _festivalsDisplayList;
		public ObservableCollection<FestivalChartResult> FestivalsDisplayList
		{
			get { return _festivalsDisplayList; }
			set
			{
				if (object.Equals(_festivalsDisplayList, value))
					return;

				_festivalsDisplayList = value;
				OnPropertyChanged("FestivalsDisplayList");
			}
		}

		/// <summary>
		/// Holds one festival per distinct ArtistCount, in the order they first appear in
		/// Festivals. Index plus one is the chart position, so artist counts 50, 50, 42, 30 give
		/// positions 1, 1, 2, 3.
		/// </summary>
		List<FestivalChartResult> _festivalPositionList;
		public List<FestivalChartResult> FestivalPositionList
		{
			get { return _festivalPositionList; }
			set
			{
				if (object.Equals(_festivalPositionList, value))
					return;

				_festivalPositionList = value;
				OnPropertyChanged("FestivalPositionList");
			}
		}

		/// <summary>
		/// Holds one entry per month between the earliest start and the latest end, built in
		/// SetUpFilterOptions. It feeds both FilterFromDate and FilterToDate.
		/// </summary>
		List<FestivalChartFilterDate> _dateOptionList;
		public List<FestivalChartFilterDate> DateOptionList
		{
			get { return _dateOptionList; }
			set
			{
				if (object.Equals(_dateOptionList, value))
					return;

				_dateOptionList = value;
				OnPropertyChanged("DateOptionList");
			}
		}

		List<FestivalChartFilterCountry> _countryOptionList;
		public List<FestivalChartFilterCountry> CountryOptionList
		{
			get { return _countryOptionList; }
			set
			{
				if (object.Equals(_countryOptionList, value))
					return;

				_countryOptionList = value;
				OnPropertyChanged("CountryOptionList");
			}
		}

		List<FestivalChartFilterDateAdded> _dateAddedOptionList;
		public List<FestivalChartFilterDateAdded> DateAddedOptionList
		{
			get { return _dateAddedOptionList; }
			set
			{
				if (object.Equals(_dateAddedOptionList, value))
					return;

				_dateAddedOptionList = value;
				OnPropertyChanged("DateAddedOptionList");
			}
		}

		List<Artist> _festivalArtists;
		public List<Artist> FestivalArtists
		{
			get { return _festivalArtists; }
			set
			{
				if (object.Equals(_festivalArtists, value))
					return;

				_festivalArtists = value;
				OnPropertyChanged("FestivalArtists");
			}
		}

		/// <summary>
		/// Matched as a case-insensitive substring of artist names in ExecuteSearchArtistsCommand.
		/// </summary>
		string _filterArtistSearchTerm  = string.Empty;
		public string FilterArtistSearchTerm
		{
			get { return _filterArtistSearchTerm; }
			set
			{
				if (string.Equals(_filterArtistSearchTerm, value, StringComparison.Ordinal))
					return;

				_filterArtistSearchTerm = value;
				OnPropertyChanged("FilterArtistSearchTerm");
			}
		}

		FestivalChartFilterCountry _filterCountry;
		public FestivalChartFilterCountry FilterCountry
		{
			get { return _filterCountry; }
			set
			{
				if (object.Equals(_filterCountry, value))
					return;

				_filterCountry = value;
				OnPropertyChanged("FilterCountry");
			}
		}

		FestivalChartFilterDate _filterFromDate;
		public FestivalChartFilterDate FilterFromDate
		{
			get { return _filterFromDate; }
			set
			{
				if (object.Equals(_filterFromDate, value))
					return;

				_filterFromDate = value;
				OnPropertyChanged("FilterFromDate");
			}
		}

		FestivalChartFilterDate _filterToDate;
		public FestivalChartFilterDate FilterToDate
		{
			get { return _filterToDate; }
			set
			{
				if (object.Equals(_filterToDate, value))
					return;

				_filterToDate = value;
				OnPropertyChanged("FilterToDate");
			}
		}

		Artist _filterArtist;
		public Artist FilterArtist
		{
			get { return _filterArtist; }
			set
			{
				if (object.Equals(_filterArtist, value))
					return;

				_filterArtist = value;
				OnPropertyChanged("FilterArtist");
			}
		}

		List<Artist> _filterArtistsResult;
		public List<Artist> FilterArtistsResult
		{
			get { return _filterArtistsResult; }
			set
			{
				if (object.Equals(_filterArtistsResult, value))
					return;

				_filterArtistsResult = value;
				OnPropertyChanged("FilterArtistsResult");
			}
		}

		bool _filterArtistNoResultsVisible;
		public bool FilterArtistNoResultsVisible
		{
			get { return _filterArtistNoResultsVisible; }
			set
			{
				if (_filterArtistNoResultsVisible == value)
					return;

				_filterArtistNoResultsVisible = value;
				OnPropertyChanged("FilterArtistNoResultsVisible");
			}
		}

		FestivalChartFilterDateAdded _filterDateAdded;
		public FestivalChartFilterDateAdded FilterDateAdded
		{
			get { return _filterDateAdded; }
			set
			{
				if (object.Equals(_filterDateAdded, value))
					return;

				_filterDateAdded = value;
				OnPropertyChanged("FilterDateAdded");
			}
		}

		List<int> NewFestivalDBEntries;

		/// <summary>
		/// Stays true from the start of a network load until its processing ends, so a
		/// ReloadFestivals message cannot interleave with it.
		/// </summary>
		bool loadingFestivals;
		Command loadFestivalsCommand;
		/// <summary>
		/// Commands are created lazily. Their CanExecute reads IsBusy, so ChangeCanExecute must be
		/// called after each IsBusy change for bound controls to update.
		/// </summary>
		public Command LoadFestivalsCommand => loadFestivalsCommand ?? (loadFestivalsCommand = new Command(async () => await ExecuteLoadFestivalsCommand(), () => {
			return !IsBusy;
		}));

		Command searchArtistsCommand;
		public Command SearchArtistsCommand => searchArtistsCommand ?? (searchArtistsCommand = new Command(async () => await ExecuteSearchArtistsCommand(), () => {
			return !IsBusy;
		}));

		Command filterFestivalsCommand;
		public Command FilterFestivalsCommand => filterFestivalsCommand ?? (filterFestivalsCommand = new Command(async () => await ExecuteFilterFestivalsCommand(), () => {
			return !IsBusy;
		}));

		public FestivalChartPageViewModel()
		{
			Festivals = new ObservableCollection<FestivalChartResult>();
			FestivalArtists = new List<Artist>();
			DateOptionList = new List<FestivalChartFilterDate>();
			CountryOptionList = new List<FestivalChartFilterCountry>();
			FilterArtistsResult = new List<Artist>();
			IsConnected = CrossConnectivity.Current.IsConnected;
			// The field already defaults to false, so this assignment changes nothing and adds no
			// connectivity subscription.
			NoResults = false;

			NewFestivalDBEntries = new List<int>();

			DateAddedOptionList = new List<FestivalChartFilterDateAdded>();
			// Days is compared with the whole days since ChartDateAdded. A value of 0 keeps only
			// festivals added to the chart today.
			DateAddedOptionList.Add(new FestivalChartFilterDateAdded { Days = 0, Display = Resources.AppResources.Today });
			DateAddedOptionList.Add(new FestivalChartFilterDateAdded { Days = 7, Display = Resources.AppResources.Last7Days });


			// Another component can ask for a refresh from App.Festivals without a new request.
			// It is sent on the main thread, and a load of this view model's own shows its own result.
			MessagingCenter.Subscribe<FestivalManager>(this, "ReloadFestivals", async (sender) => {
				if (!loadingFestivals)
					await ReloadFestivals();
			});
		}

		/// <summary>
		/// Reuses the App.Festivals instance itself and clears IsBusy before processing. A failure
		/// during processing is only reported through LoadError.
		/// </summary>
		async Task ReloadFestivals()
		{
			Festivals = App.Festivals;
			IsBusy = false;
			try
			{
				await ProcessFestivalList();
			}
			catch
			{
				LoadError = true;
			}
		}

		public async Task ExecuteLoadFestivalsCommand()
		{
			if (IsBusy)
				return;
			IsBusy = loadingFestivals = true;
			LoadFestivalsCommand.ChangeCanExecute();
			
			LoadError = false;
			// Cleared before the request, so a failed or empty response leaves an empty list,
			// which ProcessFestivalList reports as NoResults.
			Festivals = new ObservableCollection<FestivalChartResult>();
			try
			{
				// A failed token renewal skips the request and lands in the catch below.
				await App.TokenManager.ValidateAndRenewToken(App.Current.Token);

				string url = "/api/festivals/chart/";

				var client = new OAuthClient();

				var response = await client.SendGetRequest(App.Current.Token.access_token, url);
				// On an empty response the cleared collection stays in place, and App.Festivals
				// keeps its previous value.
				if (!string.IsNullOrEmpty(response))
				{
					Festivals = JsonConvert.DeserializeObject<ObservableCollection<FestivalChartResult>>(response);
					App.Festivals = Festivals;
				}
			}
			catch
			{
				LoadError = true;
			}

			// The busy gate is lifted before processing, but loadingFestivals stays set until
			// processing finishes.
			IsBusy = false;
			LoadFestivalsCommand.ChangeCanExecute();
			await ProcessFestivalList();
			loadingFestivals = false;
		}

		public async Task ProcessFestivalList()
		{
			// Shows the full list again. The filter selections and FilterCount are kept, so the
			// display no longer matches them until FilterFestivalsCommand runs.
			FestivalsDisplayList = Festivals;
			if (Festivals.Count > 0)
				await SetUpFilterOptions();

			UpdateFestivalCountHeading();
			NoResults = Festivals.Count > 0 ? false : true;

			if (Festivals.Count > 0)
			{
				FestivalPositionList = Festivals.GroupBy(g => g.ArtistCount).Select(s => s.First()).ToList();

				// SaveFestivalPositionsInDb must come before SetPositionChanges. The latter reads
				// back the row written today, and that row's PreviousPosition holds the position
				// from the last snapshot.
				await SetCurrentPositions();
				await SaveFestivalPositionsInDb();
				await SetPositionChanges();

				PositionChangesLoaded = true;
			}

		}

		public async Task SaveFestivalPositionsInDb()
		{
			FestivalChartPosition lastEntry = await App.Database.GetLastPositionEntryAsync();

			// Writes at most one snapshot per calendar day. For example, a last entry from late
			// yesterday and a load just after midnight differ by one day by date, so a new
			// snapshot is written.
			if (lastEntry == null || (DateTime.Now.Date - lastEntry.PositionDate.Date).Days >= 1)
			{

				foreach (FestivalChartResult festival in Festivals)
				{
					FestivalChartPosition newEntry = new FestivalChartPosition();
					newEntry.FestivalId = festival.Festival.FestivalId;
					newEntry.FesticketId = festival.Festival.FesticketId;
					newEntry.Position = FestivalPositionList.FindIndex(f => f.ArtistCount == festival.ArtistCount) + 1;

					FestivalChartPosition festivalLastPos = await App.Database.GetLastPositionForFestivalAsync(festival.Festival.FestivalId);

					newEntry.PositionDate = DateTime.Now;

					// On a festival's first sighting, its previous position equals its current
					// one, so it shows no change.
					if (festivalLastPos == null)
					{
						newEntry.DateAddedToChart = DateTime.Now;
						newEntry.PreviousPosition = newEntry.Position;

						await App.Database.InsertFestivalChartPositionAsync(newEntry);
					}
					else
					{
						// Reusing the stored Id keeps a single row per festival. The old Position
						// moves into PreviousPosition.
						newEntry.Id = festivalLastPos.Id;
						newEntry.DateAddedToChart = festivalLastPos.DateAddedToChart;
						newEntry.PreviousPosition = festivalLastPos.Position;

						await App.Database.UpdateFestivalChartPositionAsync(newEntry);
					}
				}
			}
		}

		/// <summary>
		/// Contains no await, so it runs synchronously and only sets ChartPosition on each
		/// festival.
		/// </summary>
		public async Task SetCurrentPositions()
		{
			foreach (FestivalChartResult festival in Festivals)
			{
				festival.ChartPosition = FestivalPositionList.FindIndex(f => f.ArtistCount == festival.ArtistCount) + 1;
			}
		}

		public async Task SetPositionChanges()
		{
			foreach (FestivalChartResult festival in Festivals)
			{

				// A null row means the festival was not stored today. This happens when today's
				// snapshot already exists and the festival has newly appeared, so it is inserted
				// here instead.
				FestivalChartPosition todaysEntry = await App.Database.GetLastPositionForFestivalAsync(festival.Festival.FestivalId);

				int festivalCurrentPos = FestivalPositionList.FindIndex(f => f.ArtistCount == festival.ArtistCount);

				if (todaysEntry == null)
				{
					festival.NewFestival = true;
					festival.ChartDateAdded = DateTime.Now;

					FestivalChartPosition newEntry = new FestivalChartPosition();
					newEntry.FestivalId = festival.Festival.FestivalId;
					newEntry.FesticketId = festival.Festival.FesticketId;
					newEntry.Position = festivalCurrentPos + 1;
					newEntry.DateAddedToChart = DateTime.Now;
					newEntry.PreviousPosition = newEntry.Position;
					newEntry.PositionDate = DateTime.Now;

					await App.Database.InsertFestivalChartPositionAsync(newEntry);
					NewFestivalDBEntries.Add(newEntry.Id);
				}
				else
				{
					// A festival counts as new only on the calendar day it was first added.
					if (DateTime.Now.Date == todaysEntry.DateAddedToChart.Date)
					{
						festival.NewFestival = true;
					}
					festival.ChartDateAdded = todaysEntry.DateAddedToChart;
					// A positive value means the festival moved up. With a previous position of 5
					// and a current index of 2, the position is 3 and the change is +2.
					festival.ChartPositionChange = (todaysEntry.PreviousPosition - (festivalCurrentPos + 1));
				}

				festival.PositionInfoLoaded = true;
			}


			NewFestivalCount = Festivals.Where(w => w.NewFestival).Count();
		}

		public async Task ExecuteSearchArtistsCommand()
		{
			if (IsBusy)
				return;

			FilterArtistNoResultsVisible = false;

			IsBusy = true;
			SearchArtistsCommand.ChangeCanExecute();

			LoadError = false;
			
			try
			{
				// The search upper-cases both sides, so an empty term matches every artist.
				// Results are grouped by ArtistId because the same artist appears in several
				// festivals. Any exception sets LoadError.
				FilterArtistsResult = FestivalArtists.Where(a => a.Name.ToUpper().Contains(FilterArtistSearchTerm.ToUpper())).GroupBy(g => g.ArtistId).Select(s => s.First()).ToList();

				if (FilterArtistsResult.Count == 0)
				{
					FilterArtistNoResultsVisible = true;
				}

			}
			catch
			{
				LoadError = true;
			}

			IsBusy = false;
			SearchArtistsCommand.ChangeCanExecute();
		}

		public async Task ExecuteFilterFestivalsCommand()
		{
			if (IsBusy)
				return;

			IsBusy = true;
			FilterFestivalsCommand.ChangeCanExecute();

			LoadError = false;

			try
			{
				// With no filter set, the full list is shown without copying.
				if (FilterArtist != null || FilterFromDate != null || FilterToDate != null || FilterCountry != null || FilterDateAdded != null)
				{

					if (FilterFromDate != null && FilterToDate != null)
					{
						// Swaps the two bounds so that from never lies after to.
						if (FilterToDate.Date < FilterFromDate.Date)
						{
							FestivalChartFilterDate tempDate = FilterToDate;
							FilterToDate = FilterFromDate;
							FilterFromDate = tempDate;
						}
					}


					// Dates are compared as month differences, so the day of the month is ignored.
					// The from bound keeps a festival if its start or end month is on or after
					// that month. A festival starting one month earlier but ending in that month
					// gives -1 and 0 and is kept. The to bound works the same way in reverse. The
					// date-added bound keeps festivals whose ChartDateAdded is at most Days days
					// ago.
					ObservableCollection<FestivalChartResult> filteredList = new ObservableCollection<FestivalChartResult>(Festivals.Where(w =>
                                             (FilterArtist == null || w.ArtistList.Any(a => a.ArtistId == FilterArtist.ArtistId)) &&

										 (FilterFromDate == null ||
											  ((w.Festival.Start.Year - FilterFromDate.Date.Year) * 12 + w.Festival.Start.Month - FilterFromDate.Date.Month >= 0) ||
											  ((w.Festival.End.Year - FilterFromDate.Date.Year) * 12 + w.Festival.End.Month - FilterFromDate.Date.Month >= 0)) &&

										 (FilterToDate == null ||
											  ((w.Festival.End.Year - FilterToDate.Date.Year) * 12 + w.Festival.End.Month - FilterToDate.Date.Month <= 0) ||
											  ((w.Festival.Start.Year - FilterToDate.Date.Year) * 12 + w.Festival.Start.Month - FilterToDate.Date.Month <= 0)) &&

                                         (FilterCountry == null || w.Festival.Country == FilterCountry.Code) &&

										 (FilterDateAdded == null || (DateTime.Now.Date - w.ChartDateAdded.Date).Days <= FilterDateAdded.Days)).ToList());


					FestivalsDisplayList = filteredList;
					// The count covers only the displayed festivals, but its visibility rule still
					// compares it with the full list's size.
					NewFestivalCount = FestivalsDisplayList.Where(w => w.NewFestival).Count();
				}
				else
				{
					FestivalsDisplayList = Festivals;
					NewFestivalCount = Festivals.Where(w => w.NewFestival).Count();
				}

				UpdateFestivalCountHeading();
				UpdateFilterCount();

			}
			catch
			{
				LoadError = true;
			}

			// Runs even after a failure. It passes the first item so the page can scroll to it.
			if(FestivalsDisplayList.Count > 0)
			{
				MessagingCenter.Send(this, "ScrollFestivalChartToTop", FestivalsDisplayList[0]);
			}

			IsBusy = false;
			FilterFestivalsCommand.ChangeCanExecute();

			//Track Festivals Filtered
			if (!App.IsDebugMode)
			{
				// Events are sent only outside debug mode, tagged with the platform and user name.
				Analytics.TrackEvent("Festivals Filtered", new Dictionary<string, string> { { "Platform", App.DevicePlatform }, { "User", App.UserName } });
			}
		}

		public async void ResetFilterCountry()
		{
			// The reset methods only clear selections. The displayed list is not refiltered until
			// FilterFestivalsCommand runs again.
			FilterCountry = null;
		}

		public async void ResetFilterDates()
		{
			FilterFromDate = null;
			FilterToDate = null;
		}

		public async void ResetFilterArtist()
		{
			FilterArtist = null;
			FilterArtistSearchTerm = "";
			FilterArtistsResult = new List<Artist>();
		}

		public async void ResetFilterDateAdded()
		{
			FilterDateAdded = null;
		}

		public async void UpdateFestivalCountHeading()
		{
			if (FestivalsDisplayList.Count == 1)
			{
				// Uses the singular resource text when exactly one festival is displayed.
				FestivalCountHeading = string.Format(Resources.AppResources.FestivalCountHeadingSingle, FestivalsDisplayList.Count);
			}
			else
			{
				FestivalCountHeading = string.Format(Resources.AppResources.FestivalCountHeading, FestivalsDisplayList.Count);
			}
		}

		public async void UpdateFilterCount()
		{
			int count = 0;

			if (FilterDateAdded != null)
				count++;

			if (FilterCountry != null)
				count++;

			// The from and to dates count together as one filter, so a country plus a from date
			// gives a count of 2.
			if (FilterFromDate != null || FilterToDate != null)
				count++;

			if (FilterArtist != null)
				count++;

			FilterCount = count;
		}

		/// <summary>
		/// Fills the artist, country and month option lists from the current Festivals and returns
		/// true when done.
		/// </summary>
		async Task<bool> SetUpFilterOptions()
		{
			DateTime startDate;
			DateTime endDate;
			if (Festivals.Count > 0)
			{
				startDate = Festivals[0].Festival.Start;
				endDate = Festivals[0].Festival.End;
			}
			else
			{
				startDate = DateTime.Now;
				endDate = DateTime.Now.AddMonths(1);
			}

			DateTime curDate = new DateTime();
			// The lists are rebuilt on each processing. CountryOptionList is then replaced by a
			// sorted copy, so bindings get a new instance.
			FestivalArtists.Clear();
			CountryOptionList.Clear();

			foreach (FestivalChartResult festival in Festivals)
			{
				if (festival.Festival.Start.Date < startDate)
				{
					startDate = festival.Festival.Start.Date;
				}
				if (festival.Festival.End.Date > endDate)
				{
					endDate = festival.Festival.End.Date;
				}

				FestivalArtists.AddRange(festival.ArtistList);

				// Countries are de-duplicated by code, and the display name comes from the first
				// festival seen with that code.
				if (!CountryOptionList.Any(a => a.Code == festival.Festival.Country))
				{
					CountryOptionList.Add(new FestivalChartFilterCountry
					{
						Code = festival.Festival.Country,
						Display = festival.Festival.CountryName
					});
				}
			}
			//Add at least one month for from/end
			if (startDate.Month == endDate.Month && startDate.Year == endDate.Year)
			{
				// The do-while steps forward one month before its first check. Without this step,
				// equal start and end months would never be met again and the loop would not end.
				endDate = endDate.AddMonths(1);
			}

			CountryOptionList = CountryOptionList.OrderBy(o => o.Display).ToList();

			List<FestivalChartFilterDate> tempOptionList = new List<FestivalChartFilterDate>();

			curDate = startDate;

			// If the start is in January and the end in March, the loop adds January and February
			// and stops once curDate reaches March. The line after it then adds March, so both
			// bounds are included.
			do
			{
				tempOptionList.Add(new FestivalChartFilterDate
				{
					Date = curDate
				});
				curDate = curDate.AddMonths(1);
			}
			while (curDate.Month != endDate.Month || curDate.Year != endDate.Year);

			tempOptionList.Add(new FestivalChartFilterDate
			{
				Date = curDate
			});

			DateOptionList = tempOptionList;

			return true;
		}

		/// <summary>
		/// Registered by the NoResults setter. While the device stays offline the handler remains
		/// subscribed, and once it is online it reloads and unsubscribes.
		/// </summary>
		private async void HandleConnectionEvent(object sender, System.EventArgs a)
		{
			if (CrossConnectivity.Current.IsConnected)
			{
				await ExecuteLoadFestivalsCommand();
				// Updated only after the reload, so the offline message stays visible until the
				// load finishes.
				IsConnected = CrossConnectivity.Current.IsConnected;
				CrossConnectivity.Current.ConnectivityChanged -= HandleConnectionEvent;
			}
		}
	}
}
