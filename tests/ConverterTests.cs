/*
 * Checks the app's value converters and the clean-up option display against fixed expectations.
 * Each converter is called through the shared Convert helper. Dates are built from DateTime.Today
 * plus a day offset and an hour of day, so the cases hold whatever time the tests run. The
 * theories pin the boundaries: where badges and colours change, how null is treated, and the text
 * for zero and negative values.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using welviTec.Helpers;
using welviTec.Model;
using Xamarin.Forms;
using Xunit;

namespace welviTec.Tests
{
    public class ConverterTests
    {
        /// <summary>
        /// Every converter is called with target type object, no parameter and the invariant
        /// culture, so only the value varies between cases.
        /// </summary>
        static object Convert(IValueConverter converter, object value) => converter.Convert(value, typeof(object), null, CultureInfo.InvariantCulture);

        [Theory]
        [InlineData(-1, "Today", "#DC0000", true)]
        [InlineData(0, "Today", "#DC0000", true)]
        [InlineData(1, "Tomorrow", "#BF654D", true)]
        [InlineData(7, "In 7 days", "#7291A3", true)]
        [InlineData(8, "In 8 days", "#7291A3", false)]
        public void UpcomingProximityBuckets(int days, string badge, string colour, bool shown)
        {
            // The 15:00 time shows that buckets follow calendar days rather than elapsed hours:
            // day 1 at 15:00 can be more than 24 hours away and is still "Tomorrow". Past dates
            // (-1) count as "Today", and the badge hides after 7 days.
            var date = DateTime.Today.AddDays(days).AddHours(15);
            Assert.Equal(badge, Convert(new UpcomingReleaseDateProximityConverter(), date));
            Assert.Equal(Color.FromHex(colour), Convert(new UpcomingReleaseDateProximityColorConverter(), date));
            Assert.Equal(shown, Convert(new UpcomingReleaseDateProximityVisibilityConverter(), date));
        }

        [Theory]
        [InlineData(1, "Today")]
        [InlineData(0, "Today")]
        [InlineData(-1, "Yesterday")]
        [InlineData(-12, "12 days ago")]
        public void DateAddedIsRelativeToToday(int days, string text)
        {
            // A date later today, or even tomorrow at 23:00, still reads "Today", and both
            // converters must give the same text for every case.
            var date = DateTime.Today.AddDays(days).AddHours(23);
            Assert.Equal(text, Convert(new DateAddedConverter(), date));
            Assert.Equal(text, Convert(new DaysAgoDateConverter(), date));
        }

        [Theory]
        [InlineData(true, 0, true)]
        [InlineData(false, 0, false)]
        [InlineData(null, 0, true)]
        [InlineData(null, -1, false)]
        public void NewColorTakesTheTodayFlagOrADate(bool? isToday, int days, bool highlighted)
        {
            // A bool is passed straight through as the flag. Without one, a date is passed
            // instead, and only today's date is highlighted.
            object value = isToday ?? (object)DateTime.Today.AddDays(days).AddHours(9);
            Assert.Equal(highlighted ? Color.FromHex("#26FFFFFF") : Color.Transparent, Convert(new NewColorConverter(), value));
        }

        [Theory]
        [InlineData(null, false)]
        [InlineData(0, false)]
        [InlineData(4, true)]
        public void DataEnteredNeedsALength(int? length, bool entered)
        {
            // Both null and zero count as nothing entered, and any positive length counts as
            // entered.
            Assert.Equal(entered, Convert(new DataEnteredConverter(), length));
        }

        [Theory]
        [InlineData(0, "-", "#6F7475")]
        [InlineData(3, "3", "#2ECC71")]
        [InlineData(-2, "2", "#DC0000")]
        public void PositionChangeSizeAndColour(int change, string text, string colour)
        {
            // The change is shown as its absolute value, with the sign carried only by the colour:
            // -2 reads "2" in red, and zero reads "-" in grey.
            Assert.Equal(text, Convert(new PositionChangeIntConverter(), change));
            Assert.Equal(Color.FromHex(colour), Convert(new PositionChangeColorConverter(), change));
        }

        [Fact]
        public void ArtistListJoinsUpperCasedNames()
        {
            var artists = new List<Artist> { new Artist { Name = "Maple Run" }, new Artist { Name = "Lumen Vale" } };
            Assert.Equal("MAPLE RUN · LUMEN VALE", Convert(new ArtistListConverter(), artists));
            // A null list gives an empty string, unlike UppercaseConverter below, which returns
            // null for null.
            Assert.Equal("", Convert(new ArtistListConverter(), null));
        }

        [Fact]
        public void UppercaseKeepsAMissingTextMissing()
        {
            Assert.Equal("LOG IN", Convert(new UppercaseConverter(), "Log in"));
            Assert.Null(Convert(new UppercaseConverter(), null));
        }

        [Theory]
        [InlineData(0, "m", "Never")]
        [InlineData(1, "w", "1 weeks")]
        [InlineData(1, "m", "1 month")]
        [InlineData(3, "x", "3 months")]
        public void CleanUpOptionDisplay(int value, string type, string display)
        {
            // Zero means "Never" whatever the type. "w" gives "1 weeks" with no singular form, "m"
            // gives "1 month", and an unrecognised type such as "x" is shown as months.
            Assert.Equal(display, new CleanUpPlaylistOption { PeriodValue = value, PeriodType = type }.Display);
        }
    }
}
