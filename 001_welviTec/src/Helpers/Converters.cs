/*
 * Value converters that turn release dates, track counts, chart moves, artist lists and flags into
 * the text, colours and icon resource paths the pages bind to. All derive from OneWayConverter,
 * which also serves as a XAML markup extension. It also supplies DaysFromToday, the whole-day
 * difference the relative-date converters share. Dates are compared as calendar days against the
 * device's today, so time of day never matters. A template selector at the end hands the same
 * release cell template to every item.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using welviTec.Model;
using welviTec.Resources;
using welviTec.ViewCells;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace welviTec.Helpers
{
    /// <summary>
    /// Base of the one-way converters; also usable in markup syntax, e.g. Converter={helpers:X}.
    /// </summary>
    public abstract class OneWayConverter : IValueConverter, IMarkupExtension
    {
        public abstract object Convert(object value, Type targetType, object parameter, CultureInfo culture);

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Bindings using these converters must be one-way; a write-back throws.
            throw new NotSupportedException();
        }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            // Returns this very instance, so each markup use yields the converter object the
            // parser created for it.
            return this;
        }

        protected static int DaysFromToday(object value)
        {
            // The time of day is dropped before subtracting: yesterday gives -1, today 0, tomorrow
            // 1. The value must be a DateTime or the cast throws.
            return (((DateTime)value).Date - DateTime.Today).Days;
        }
    }

    /// <summary>
    /// Release type (SINGLE, ALBUM, COMPILATION) to its icon; anything else gets the transparent icon.
    /// </summary>
    public class IconConverter : OneWayConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null or non-string value falls through to the transparent icon.
            switch (value as string)
            {
                case ReleaseType.Single:
                    return "welviTec.Images.single.svg";
                case ReleaseType.Album:
                    return "welviTec.Images.album.svg";
                case ReleaseType.Compilation:
                    return "welviTec.Images.compilation.svg";
                default:
                    return "welviTec.Images.transparent.svg";
            }
        }
    }

    /// <summary>
    /// The culture's "new" badge for a date that is today, else the transparent icon.
    /// </summary>
    public class NewIconConverter : OneWayConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only today gets the badge, whose path goes through
            // SVGIconPathTranslator.TranslatePath; yesterday and tomorrow get the transparent
            // icon.
            return DaysFromToday(value) == 0
                ? SVGIconPathTranslator.TranslatePath("welviTec.Images.new.svg")
                : "welviTec.Images.transparent.svg";
        }
    }

    /// <summary>
    /// Same behaviour as NewIconConverter under a second name.
    /// </summary>
    public class NewIconTranslator : NewIconConverter
    {
    }

    /// <summary>
    /// Highlight for today's items: takes a bool (IsToday) or a date.
    /// </summary>
    public class NewColorConverter : OneWayConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A bool is used as it stands; any other value must be a DateTime and counts as new
            // only when it falls on today.
            bool isNew = value is bool ? (bool)value : DaysFromToday(value) == 0;
            return isNew ? Color.FromHex("#26FFFFFF") : Color.Transparent;
        }
    }

    /// <summary>
    /// Relative date: Today, Yesterday or "n days ago".
    /// </summary>
    public class DateAddedConverter : OneWayConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Negated so past dates count up: a date three days back gives 3 and the DaysAgo text
            // filled with 3. Any future date falls into Today.
            int days = -DaysFromToday(value);
            if (days <= 0)
                return AppResources.Today;
            if (days == 1)
                return AppResources.Yesterday;
            return string.Format(AppResources.DaysAgo, days);
        }
    }

    /// <summary>
    /// Same behaviour as DateAddedConverter under a second name.
    /// </summary>
    public class DaysAgoDateConverter : DateAddedConverter
    {
    }

    public class DateCreatedConverter : OneWayConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null gives empty text; otherwise the value fills the DateCreated pattern using the
            // binding culture.
            return value == null ? "" : string.Format(culture, AppResources.DateCreated, value);
        }
    }

    public class UpcomingReleaseDateConverter : OneWayConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Day without leading zero, abbreviated month name in the binding culture, and
            // four-digit year.
            return ((DateTime)value).ToString("d MMM yyyy", culture);
        }
    }

    /// <summary>
    /// Badge text for a release within the next 7 days: Today, Tomorrow or "In n days".
    /// </summary>
    public class UpcomingReleaseDateProximityConverter : OneWayConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Past dates also show Today; 5 days ahead gives the InDays text filled with 5.
            int days = DaysFromToday(value);
            if (days <= 0)
                return AppResources.Today;
            if (days == 1)
                return AppResources.Tomorrow;
            return string.Format(AppResources.InDays, days);
        }
    }

    public class UpcomingReleaseDateProximityColorConverter : OneWayConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int days = DaysFromToday(value);
            // Three colours: one for today or earlier, one for tomorrow, one for anything later.
            return Color.FromHex(days <= 0 ? "#DC0000" : days == 1 ? "#BF654D" : "#7291A3");
        }
    }

    public class UpcomingReleaseDateProximityVisibilityConverter : OneWayConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // True for any date up to 7 days ahead, past dates included.
            return DaysFromToday(value) <= 7;
        }
    }

    public class NumberOfTracksConverter : OneWayConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int tracks = (int)value;
            // Zero or negative counts show nothing, 1 uses the singular text, and 12 fills Tracks
            // with 12.
            if (tracks <= 0)
                return "";
            return tracks == 1 ? AppResources.TrackSingle : string.Format(AppResources.Tracks, tracks);
        }
    }

    /// <summary>
    /// Artist names, upper-cased and joined by " · ", as the festival page lists them.
    /// </summary>
    public class ArtistListConverter : OneWayConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var artists = value as IEnumerable<Artist>;
            // Anything not a sequence of Artist gives empty text; names are upper-cased in the
            // current culture, so two artists give "A · B".
            return artists == null ? "" : string.Join(" · ", artists.Select(a => a.Name.ToUpper()));
        }
    }

    /// <summary>
    /// Inactive (deleted) flag to the artist icon, as the search results show it.
    /// </summary>
    public class ArtistListIconConverter : OneWayConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (bool)value ? "welviTec.Images.inactiveartists.svg" : "welviTec.Images.artists.svg";
        }
    }

    /// <summary>
    /// Size of a chart move; the arrow beside it shows the direction, and no move shows "-".
    /// </summary>
    public class PositionChangeIntConverter : OneWayConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int change = (int)value;
            // -3 and 3 both show "3", leaving the direction to the colour and arrow.
            return change == 0 ? "-" : Math.Abs(change).ToString();
        }
    }

    public class PositionChangeColorConverter : OneWayConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int change = (int)value;
            // Positive, negative and zero moves each get their own colour.
            return Color.FromHex(change > 0 ? "#2ECC71" : change < 0 ? "#DC0000" : "#6F7475");
        }
    }

    public class SelectedItemColorConverter : OneWayConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (bool)value ? Color.FromHex("#19FFFFFF") : Color.Transparent;
        }
    }

    public class SelectedMenuItemColorConverter : OneWayConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Color.FromHex((bool)value ? "#DAE2E7" : "#EBF0F4");
        }
    }

    /// <summary>
    /// Text length to "something entered"; a null length (no text) is false.
    /// </summary>
    public class DataEnteredConverter : OneWayConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Anything that is not a positive int, null included, gives false.
            return value is int && (int)value > 0;
        }
    }

    public class StatusImageConverter : OneWayConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (bool)value ? "welviTec.Images.tick.svg" : "welviTec.Images.statusalert.svg";
        }
    }

    public class ReleaseDataTemplateSelector : DataTemplateSelector
    {
        readonly DataTemplate releaseTemplate = new DataTemplate(typeof(ReleaseCell));

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // Every release uses this one shared ReleaseCell template, whatever the item.
            return releaseTemplate;
        }
    }
}
