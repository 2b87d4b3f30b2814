/*
 * Adds nothing to BaseViewModel; it gives the no-internet page its binding context.
 */
namespace welviTec.ViewModel
{
    public class NoInternetPageViewModel : BaseViewModel
    {
    }
}
