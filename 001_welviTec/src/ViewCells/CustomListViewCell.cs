/*
 * Empty ViewCell subclass that adds no behaviour of its own.
 */
using Xamarin.Forms;

namespace welviTec.ViewCells
{
    public class CustomListViewCell: ViewCell
    {
        public CustomListViewCell()
        {
        }
    }
}
