/*
 * Shows an onboarding page bound to an OnboardPageViewModel, built from an optional type name, and
 * leaves it when the close control is tapped.
 */
using System;

using Xamarin.Forms;

using welviTec.Model;
using welviTec.ViewModel;

namespace welviTec.View
{
	public partial class OnboardPage : ContentPage
	{		
		OnboardPageViewModel vm;

		public OnboardPage()
		{
			vm = new OnboardPageViewModel();
			// The view model is assigned before the XAML loads.
			this.BindingContext = vm;
			
			InitializeComponent();

		}

		public OnboardPage(string onboardTypeName)
			{
			vm = new OnboardPageViewModel(onboardTypeName);
			this.BindingContext = vm;
			
			InitializeComponent();

			}

		public void LoadData(string onboardTypeName) {
		}

		async void CloseTapped(object sender, EventArgs args)
		 {
						   // Pops this page off the navigation stack, back to the page that pushed
						   // it.
						   await Navigation.PopAsync();
		 }
	}
}
