/*
 * Draws a centred horizontal row of images, one per item in ItemsSource. The item whose index
 * equals Position gets SelectedIndicator and the rest get UnselectedIndicator. All six bindable
 * properties are made through Create, which hooks the same handler, so any property change clears
 * the children and rebuilds the whole row. For example, 3 items with Position 1 give unselected,
 * selected, unselected.
 */
using System.Collections;
using Xamarin.Forms;

namespace welviTec.Carousel
{
    /// <summary>
    /// A row of page dots: one image per item of ItemsSource, the one at Position showing SelectedIndicator.
    /// </summary>
    public class CarouselIndicators : StackLayout
    {
        public static readonly BindableProperty IndicatorHeightProperty = Create(nameof(IndicatorHeight), typeof(double), 0.0);
        public static readonly BindableProperty IndicatorWidthProperty = Create(nameof(IndicatorWidth), typeof(double), 0.0);
        public static readonly BindableProperty UnselectedIndicatorProperty = Create(nameof(UnselectedIndicator), typeof(string), null);
        public static readonly BindableProperty SelectedIndicatorProperty = Create(nameof(SelectedIndicator), typeof(string), null);
        public static readonly BindableProperty PositionProperty = Create(nameof(Position), typeof(int), 0);
        public static readonly BindableProperty ItemsSourceProperty = Create(nameof(ItemsSource), typeof(IEnumerable), null);

        public CarouselIndicators()
        {
            Orientation = StackOrientation.Horizontal;
            HorizontalOptions = LayoutOptions.Center;
        }

        public double IndicatorHeight
        {
            get { return (double)GetValue(IndicatorHeightProperty); }
            set { SetValue(IndicatorHeightProperty, value); }
        }

        public double IndicatorWidth
        {
            get { return (double)GetValue(IndicatorWidthProperty); }
            set { SetValue(IndicatorWidthProperty, value); }
        }

        public string UnselectedIndicator
        {
            get { return (string)GetValue(UnselectedIndicatorProperty); }
            set { SetValue(UnselectedIndicatorProperty, value); }
        }

        public string SelectedIndicator
        {
            get { return (string)GetValue(SelectedIndicatorProperty); }
            set { SetValue(SelectedIndicatorProperty, value); }
        }

        public int Position
        {
            get { return (int)GetValue(PositionProperty); }
            set { SetValue(PositionProperty, value); }
        }

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        /// <summary>
        /// Only a new value for a property triggers Draw; adding items to the same ItemsSource
        /// collection does not redraw the row.
        /// </summary>
        static BindableProperty Create(string name, System.Type type, object defaultValue)
        {
            return BindableProperty.Create(name, type, typeof(CarouselIndicators), defaultValue,
                propertyChanged: (b, o, n) => ((CarouselIndicators)b).Draw());
        }

        void Draw()
        {
            Children.Clear();
            // A null ItemsSource leaves the row empty.
            if (ItemsSource == null)
                return;
            int index = 0;
            // Items are only counted, never read; a Position outside 0 to count-1 leaves every dot
            // unselected.
            foreach (var item in ItemsSource)
            {
                Children.Add(new Image
                {
                    Source = index++ == Position ? SelectedIndicator : UnselectedIndicator,
                    HeightRequest = IndicatorHeight,
                    WidthRequest = IndicatorWidth
                });
            }
        }
    }
}
