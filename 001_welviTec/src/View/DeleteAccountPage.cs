/*
 * Page code that makes one view model its binding context and hands the delete click and picker
 * changes on to it.
 */
using System;
using welviTec.ViewModel;
using Xamarin.Forms;

namespace welviTec.View
{
    public partial class DeleteAccountPage : ContentPage
    {
        private DeleteAccountPageViewModel vm;

        public DeleteAccountPage()
        {
            InitializeComponent();
            // Kept in vm so both handlers act on the same object the page binds to.
            vm = new DeleteAccountPageViewModel();
            BindingContext = vm;
        }

        public void OnDeleteClicked(object o, EventArgs e)
        {
            vm.SendDeleteRequestCommand.Execute(null);
        }

        public void OnReasonSelected(object o, EventArgs e)
        {
            // The picker index is copied across by hand, and -1 means nothing is picked.
            vm.ReasonSelectedIndex = reasonPicker.SelectedIndex;
        }
    }
}
