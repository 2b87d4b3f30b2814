/*
 * Trigger action that clears the ListView's selection by setting SelectedItem to null whenever it
 * fires.
 */
using Xamarin.Forms;

namespace welviTec.Triggers
{
    public class SelectedListViewItemAction:TriggerAction<ListView>
    {
        protected override void Invoke(ListView sender)
        {
            sender.SelectedItem = null; 
        }
    }
}
