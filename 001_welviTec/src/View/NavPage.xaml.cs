/*
 * Wraps a page in a NavigationPage, adding no behavior of its own.
 */
using Xamarin.Forms;

namespace welviTec.View
{
    public class NavPage : NavigationPage
    {
        public NavPage(Page page) : base(page) {
        }
    }
}
