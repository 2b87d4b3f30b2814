/*
 * Builds a view model from the given string, binds the page to it, and runs its user association
 * when register is clicked.
 */
using System;
using welviTec.ViewModel;
using Xamarin.Forms;

namespace welviTec.View
{
    public partial class AssociatePage : ContentPage
    {
        AssociatePageViewModel vm;

        public AssociatePage(string resp)
        {
          vm = new AssociatePageViewModel(resp);
          // Set before InitializeComponent, so XAML bindings resolve against this view model.
          BindingContext = vm;
          InitializeComponent ();
        }  

        public async void OnRegisterClicked(object o, EventArgs e) {
            await vm.AssociateUser();
        }
    }
}
