using System;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using welviTec.ViewModel;

using welviTec.Resources;

namespace welviTec.View
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class NewReleaseSettingsPage : ContentPage
    {
		/// <summary>
		/// Created once in the constructor and also set as the binding context, so the XAML
		/// bindings and the handlers below share one instance.
		/// </summary>
		NewReleaseSettingsPageViewModel vm;

		public NewReleaseSettingsPage()
		{
			InitializeComponent();

			vm = new NewReleaseSettingsPageViewModel();
			BindingContext = vm;

			// Alerts and the filter list height react to view model property notifications, not to
			// page events.
			vm.PropertyChanged += OnViewModelPropertyChanged;
			// Recomputing on resize keeps the row height in step with the list even when no view
			// model notification arrives.
			filtersListView.SizeChanged += OnFilterListSizeChanged;

			// remove selection of tapped filter
			filtersListView.ItemTapped += async (sender, args) => {
				if (filtersListView.SelectedItem == null) return;
				filtersListView.SelectedItem = null;
			};

		}

		#region Event handlers

		async void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Other property changes are ignored, and each of the three flags acts only when its
			// new value is true.
			if (e.PropertyName != "SettingsUpdated" && e.PropertyName != "UpdateError" && e.PropertyName != "FilterListUpdated") return;

			var vm = (NewReleaseSettingsPageViewModel)sender;

			if (e.PropertyName == "SettingsUpdated" && vm.SettingsUpdated)
			{
				await DisplayAlert(AppResources.Success, AppResources.NewReleaseSettingsUpdateSuccessMsg, AppResources.OK);
			}
			else if (e.PropertyName == "UpdateError" && vm.UpdateError)
			{
				await DisplayAlert(AppResources.Error, AppResources.NewReleaseSettingsUpdateErrorMsg, AppResources.OK);
			}
			else if (e.PropertyName == "FilterListUpdated" && vm.FilterListUpdated)
			{
				SetFilterListRowHeight();
			}
		}

		void OnFilterListSizeChanged(object s, EventArgs e)
		{
			SetFilterListRowHeight();
		}

		#endregion Event handlers

		#region Helper methods

		void SetFilterListRowHeight()
		{
			// While the view model has no filter list, the row height is left unchanged.
			if (vm.FilterList == null) return;

			// Each filter takes 35 units, so four filters give a row height of 140.
			filterListRow.Height = vm.FilterList.Count * 35;
		}

		#endregion Helper methods

		public void OnAddFilterClicked(object o, EventArgs e)
		{
			// Passes the entry's current text unchanged to the view model, with no check made
			// here.
			vm.ExecuteAddFilterCommand(newFilterEntry.Text);
		}

		protected override void OnAppearing() {
			base.OnAppearing();
		}
	}
}
