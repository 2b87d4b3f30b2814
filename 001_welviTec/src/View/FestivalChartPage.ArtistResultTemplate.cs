/*
 * Builds the list-row template for artist results, showing each item's Name in white text on a
 * faintly translucent strip.
 */
using welviTec.ViewCells;
using Xamarin.Forms;

namespace welviTec.View
{
    public partial class FestivalChartPage : ContentPage
	{
		DataTemplate CreateArtistResultItemTemplate ()
		{
			// The factory lambda runs for each cell created, so each row gets its own label and
			// stack.
			return new DataTemplate (() => {
				var nameLabel = new Label {
					TextColor = Color.White,
					FontSize = 15
				};
				nameLabel.SetBinding (Label.TextProperty, "Name");

				var resultStack = new StackLayout {
					Spacing = 0,
					Padding = new Thickness (8, 8),
					BackgroundColor = new Color (1, 1, 1, 0.09803921729326248),
					Children = { nameLabel }
				};

				return new CustomListViewCell { View = resultStack };
			});
		}
	}
}
