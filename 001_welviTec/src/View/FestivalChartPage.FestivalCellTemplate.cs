/*
 * Builds in code the view for one festival chart entry and returns it wrapped in a
 * CustomListViewCell. The cell is a three-row grid. The top row layers a background box, a
 * disk-cached card image and a tinted overlay, and pins a position badge, an artist count, a "new"
 * marker and position-change arrows around them. The middle row stacks the name, the place and
 * dates, and the artist list, and the bottom row shows when the entry was added. All content comes
 * from bindings on the cell's binding context, some passed through converters that GetConverter
 * finds by key in page resources first, then in application resources.
 */
using Xamarin.Forms;
using FFImageLoading.Forms;
using FFImageLoading.Cache;
using welviTec.Images;
using welviTec.Resources;
using welviTec.ViewCells;

namespace welviTec.View
{
    public partial class FestivalChartPage : ContentPage
    {
        /// <summary>
        /// Each call creates a fresh set of views and bindings, so no view instance is shared
        /// between cells. The order of the RelativeLayout additions matters because each
        /// RelativeToView constraint refers to a sibling that has to be added before it.
        /// </summary>
        private object LoadDataTemplate()
        {
            // MARK: LOAD VIEW
            var festivalBackgrBoxView = new BoxView
            {
                StyleId = "festivalBackgrBoxView",
                BackgroundColor = Color.FromHex("#3F1F2E3B")
            };

            // AspectFill fills the whole box and crops any overflow instead of letting the
            // background show at the edges.
            var festivalImage = new CachedImage
            {
                StyleId = "festivalImage",
                Aspect = Aspect.AspectFill,
                CacheType = CacheType.Disk
            };
            // The nested path reads CardImage from the context's Festival object, and the binding
            // re-evaluates when Festival changes.
            festivalImage.SetBinding(CachedImage.SourceProperty, "Festival.CardImage");

            // This overlay is added after the image and takes the image's size, so it tints the
            // whole picture and makes the white badge and labels easier to read.
            var festivalImageBoxView = new BoxView
            {
                StyleId = "festivalImageBoxView",
                BackgroundColor = Color.FromHex("#3F1F2E3B")
            };

            // This badge and the position label, the change label and the added label all bind
            // visibility to PositionInfoLoaded, so they appear and hide together.
            var positionCircle = new SvgImage
            {
                StyleId = "positionCircle",
                ResourceId = "welviTec.Images.whitecircle.svg",
                WidthRequest = 22,
                HeightRequest = 22,
                Margin = new Thickness(0, 0, 0, 0)
            };
            positionCircle.SetBinding(VisualElement.IsVisibleProperty, "PositionInfoLoaded");

            // The label is placed at the circle's origin with the circle's size, so centered text
            // lands in the middle of the badge.
            var chartPositionLabel = new Label //... Position inside the circle ...
            {
                FontSize = 12,
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.FromHex("#1F2E3B"),
                XAlign = TextAlignment.Center,
                YAlign = TextAlignment.Center
            };
            chartPositionLabel.SetBinding(Label.TextProperty, "ChartPosition");
            chartPositionLabel.SetBinding(VisualElement.IsVisibleProperty, "PositionInfoLoaded");

            // The 17.5 offsets are half of the 35-unit icon. The icon is centered horizontally and
            // straddles the bottom edge of the image: on a 320x78 image its origin is (142.5,
            // 60.5).
            var artistIcon = new SvgImage
            {
                StyleId = "artistIcon",
                ResourceId = "welviTec.Images.artists.svg",
                WidthRequest = 35,
                HeightRequest = 35,
                Margin = new Thickness(0, 0, 0, 0)
            };

            // The label takes the icon's position and size and is moved down 7 units, so the count
            // sits over the lower part of the icon.
            var artistCountLabel = new Label //... Artist Count ...
            {
                FontSize = 14,
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.FromRgb(255, 255, 255),
                XAlign = TextAlignment.Center,
                HeightRequest = 20
            };
            artistCountLabel.SetBinding(Label.TextProperty, "ArtistCount");

            // The icon's resource id is not fixed. NewIconTranslator computes it from
            // ChartDateAdded, while the separate NewFestival flag decides whether it is shown at
            // all.
            var newIcon = new SvgImage //... Only shown for new festivals ...
            {
                WidthRequest = 26,
                HeightRequest = 26
            };
            newIcon.SetBinding(SvgImage.ResourceIdProperty, new Binding("ChartDateAdded", converter: GetConverter("NewIconTranslator")));
            newIcon.SetBinding(VisualElement.IsVisibleProperty, "NewFestival");

            // The up and down arrows share the same spot. Only the bound ChartPositionChangeUp or
            // ChartPositionChangeDown flag decides which one is visible.
            var positionChangeUp = new SvgImage
            {
                StyleId = "positionChangeUp",
                ResourceId = "welviTec.Images.arrow-up.svg",
                WidthRequest = 7,
                HeightRequest = 8,
                Margin = new Thickness(0, 0, 0, 0)
            };
            positionChangeUp.SetBinding(VisualElement.IsVisibleProperty, "ChartPositionChangeUp");

            var positionChangeDown = new SvgImage
            {
                StyleId = "positionChangeDown",
                ResourceId = "welviTec.Images.arrow-down.svg",
                WidthRequest = 7,
                HeightRequest = 8,
                Margin = new Thickness(0, 0, 0, 0)
            };
            positionChangeDown.SetBinding(VisualElement.IsVisibleProperty, "ChartPositionChangeDown");

            // Text and color both come from ChartPositionChange through two different converters,
            // so one integer drives both what is shown and how it is tinted.
            var positionChangeLabel = new Label //... Position Status ...
            {
                FontSize = 10,
                FontAttributes = FontAttributes.None
            };
            positionChangeLabel.SetBinding(Label.TextProperty, new Binding("ChartPositionChange", converter: GetConverter("PositionChangeIntConverter")));
            positionChangeLabel.SetBinding(Label.TextColorProperty, new Binding("ChartPositionChange", converter: GetConverter("PositionChangeColorConverter")));
            positionChangeLabel.SetBinding(VisualElement.IsVisibleProperty, "PositionInfoLoaded");

            var relativeLayout = new RelativeLayout
            {
                Margin = new Thickness(0, 0, 0, 0)
            };
            // Row 0 of the grid, whose Auto height follows the layout's content.
            Grid.SetRow(relativeLayout, 0);

            // Every other child here is sized or placed from this box directly or through a chain,
            // so changing the 0.24375 ratio moves the whole top row.
            relativeLayout.Children.Add(festivalBackgrBoxView,
                widthConstraint: Constraint.RelativeToParent(parent => parent.Width),
                heightConstraint: Constraint.RelativeToParent(parent => parent.Width * 0.24375));
            relativeLayout.Children.Add(festivalImage,
                widthConstraint: Constraint.RelativeToView(festivalBackgrBoxView, (parent, sibling) => sibling.Width),
                heightConstraint: Constraint.RelativeToView(festivalBackgrBoxView, (parent, sibling) => sibling.Height));
            relativeLayout.Children.Add(festivalImageBoxView,
                widthConstraint: Constraint.RelativeToView(festivalImage, (parent, sibling) => sibling.Width),
                heightConstraint: Constraint.RelativeToView(festivalImage, (parent, sibling) => sibling.Height));
            // With only x and y given, the circle keeps its requested 22x22 size at (16,16).
            relativeLayout.Children.Add(positionCircle,
                Constraint.Constant(16),
                Constraint.Constant(16));
            relativeLayout.Children.Add(chartPositionLabel,
                Constraint.Constant(16),
                Constraint.Constant(16),
                Constraint.RelativeToView(positionCircle, (parent, sibling) => sibling.Width),
                Constraint.RelativeToView(positionCircle, (parent, sibling) => sibling.Height));
            // The results are worked through at the artistIcon declaration.
            relativeLayout.Children.Add(artistIcon,
                Constraint.RelativeToView(festivalImage, (parent, sibling) => sibling.Width * 0.5 - 17.5),
                Constraint.RelativeToView(festivalImage, (parent, sibling) => sibling.Height - 17.5));
            relativeLayout.Children.Add(artistCountLabel,
                Constraint.RelativeToView(artistIcon, (parent, sibling) => sibling.X),
                Constraint.RelativeToView(artistIcon, (parent, sibling) => sibling.Y + 7),
                Constraint.RelativeToView(artistIcon, (parent, sibling) => sibling.Width),
                Constraint.RelativeToView(artistIcon, (parent, sibling) => sibling.Height));
            // The "new" marker sits 30 units left of the artist icon and 4 units lower, which
            // keeps it just beside the 26-wide icon on the same line.
            relativeLayout.Children.Add(newIcon,
                Constraint.RelativeToView(artistIcon, (parent, sibling) => sibling.X - 30),
                Constraint.RelativeToView(artistIcon, (parent, sibling) => sibling.Y + 4));
            // The arrows sit 34 units in from the image's right edge and 12 units below its
            // bottom. On a 320x78 image that is (286, 90).
            relativeLayout.Children.Add(positionChangeUp,
                Constraint.RelativeToView(festivalImage, (parent, sibling) => sibling.Width - 34),
                Constraint.RelativeToView(festivalImage, (parent, sibling) => sibling.Height + 12));
            relativeLayout.Children.Add(positionChangeDown,
                Constraint.RelativeToView(festivalImage, (parent, sibling) => sibling.Width - 34),
                Constraint.RelativeToView(festivalImage, (parent, sibling) => sibling.Height + 12));
            // The change text starts 12 units to the right of the arrows and 3 units higher, so it
            // follows the 7-wide arrow with a small gap.
            relativeLayout.Children.Add(positionChangeLabel,
                Constraint.RelativeToView(festivalImage, (parent, sibling) => sibling.Width - 22),
                Constraint.RelativeToView(festivalImage, (parent, sibling) => sibling.Height + 9));

            var festivalName = new Label //... First Text - Festival Name
            {
                StyleId = "festivalName",
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.FromRgb(255, 255, 255),
                LineBreakMode = LineBreakMode.WordWrap,
                XAlign = TextAlignment.Center
            };
            // WordWrap lets long names run over several lines, and the Auto-height row grows to
            // fit them.
            festivalName.SetBinding(Label.TextProperty, "Festival.Name");

            var cityAndCountryLabel = new Label
            {
                FontSize = 10,
                FontAttributes = FontAttributes.None,
                TextColor = Color.FromHex("#7291A3"),
                Margin = new Thickness(0, 0, 8, 0)
            };
            cityAndCountryLabel.SetBinding(Label.TextProperty, "Festival.CityAndCountryName");

            var dateLabel = new Label
            {
                FontSize = 10,
                FontAttributes = FontAttributes.None,
                TextColor = Color.FromHex("#7291A3")
            };
            dateLabel.SetBinding(Label.TextProperty, "Festival.DateFormatted");

            var artistListLabel = new Label //... Artist List ...
            {
                FontSize = 12,
                FontAttributes = FontAttributes.None,
                TextColor = Color.FromHex("#BF654D"),
                XAlign = TextAlignment.Center
            };
            // ArtistListConverter turns the bound ArtistList into the displayed string.
            artistListLabel.SetBinding(Label.TextProperty, new Binding("ArtistList", converter: GetConverter("ArtistListConverter")));

            // Zero spacing keeps the three lines tight. The inner horizontal stack's 8-unit top
            // and bottom padding provides the only vertical gaps.
            var infoStack = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Spacing = 0,
                Padding = new Thickness(16, 0, 16, 0),
                Children =
                {
                    festivalName,
                    new StackLayout { //... Left: City & Country -- Right: StartDate-EndDate
                        Orientation = StackOrientation.Horizontal,
                        Spacing = 0,
                        Padding = new Thickness(0, 8, 0, 8),
                        HorizontalOptions = LayoutOptions.Center,
                        Children =
                        {
                            cityAndCountryLabel,
                            dateLabel
                        }
                    },
                    artistListLabel
                } // Children END
            };
            Grid.SetRow(infoStack, 1);

            var addedLabel = new Label //... Added to chart ...
            {
                FontSize = 9,
                FontAttributes = FontAttributes.None,
                TextColor = Color.FromHex("#6F7475"),
                Margin = new Thickness(0, 8, 0, 0),
                HorizontalOptions = LayoutOptions.Center,
                HeightRequest = 14
            };
            // The format string comes from the "AddedRelativeTime" translation key, and the
            // days-ago value from the converter is inserted into it. If ProvideValue returns
            // something that is not a string, the cast yields null and the binding shows the
            // converted value unformatted.
            addedLabel.SetBinding(Label.TextProperty, new Binding("ChartDateAdded",
                converter: GetConverter("DaysAgoDateConverter"),
                stringFormat: new TranslateExtension { Text = "AddedRelativeTime" }.ProvideValue(null) as string));
            addedLabel.SetBinding(VisualElement.IsVisibleProperty, "PositionInfoLoaded");
            Grid.SetRow(addedLabel, 2);

            // The first two rows size to their content and the last is fixed at 22 units. This
            // keeps space for the added label even when it is hidden, and the 16-unit bottom
            // padding separates cells.
            var grid = new Grid
            {
                RowSpacing = 0,
                Padding = new Thickness(0, 0, 0, 16),
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = new GridLength(22) }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star }
                }
            };
            grid.Children.Add(relativeLayout);
            grid.Children.Add(infoStack);
            grid.Children.Add(addedLabel);

            return new CustomListViewCell()
            {
                View = grid
            }; // View END
        }

        /// <summary>
        /// Looks up a converter by resource key and returns null when the key is missing everywhere
        /// or the stored value is not an IValueConverter. A null converter passed to a Binding
        /// makes it pass the raw value through.
        /// </summary>
        private IValueConverter GetConverter(string key)
        {
            object value;
            // Page resources are searched first, so a page-level entry overrides an
            // application-level one with the same key. Resources may be null when the page defines
            // none, hence the check.
            if (Resources != null && Resources.TryGetValue(key, out value))
                return value as IValueConverter;
            // Application.Current can be null before the application starts, and its Resources can
            // be null if none are defined, so both are checked before the fallback lookup.
            if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                return value as IValueConverter;
            return null;
        }
    }
}
