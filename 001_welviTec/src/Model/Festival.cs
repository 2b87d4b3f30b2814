/*
 * Describes a festival and derives display strings from its raw fields. It builds location text,
 * turning the country code into a region name when possible, and a start-to-end date range that
 * collapses to a single date when both ends fall on the same day. StartDateFormatted followed by
 * EndDateFormatted gives the same text as DateFormatted in every case.
 */
using System;
using System.Globalization;

namespace welviTec.Model
{
    public class Festival
    {
        public int FestivalId { get; set; }
        public int FesticketId { get; set; }
        public string Name { get; set; }
        public string Slug { get; set; }
        public string Edition { get; set; }
        public DateTime Start { get; set; }
        public DateTime End { get; set; }
        public string Status { get; set; }
        public string Website { get; set; }
        public string Baseline { get; set; }
        public string Logo { get; set; }
        public string CardImage { get; set; }
        public string BackgroundPicture { get; set; }
        public string LocationName { get; set; }
        public string LocationInfo { get; set; }
        public string Latitude { get; set; }
        public string Longitude { get; set; }
        public string Address { get; set; }
        public string City { get; set; }
        public string Postcode { get; set; }
        public string Country { get; set; }
        public string Url { get; set; }
        public string PackagesUrl { get; set; }

        public bool StoreAvailable { get; set; }

        public DateTime DateAdded { get; set; }

        public bool DeleteFlag { get; set; }

        public string CityAndCountry
        {
            get
            {
                return City + ", " + Country;
            }
        }

        public string CityAndCountryName
        {
            get
            {
                try
                {
                    // RegionInfo expects a region name such as a two-letter country code, so 'FR'
                    // becomes 'France'. An unknown or malformed Country throws, and a null one
                    // throws ArgumentNullException, which the ArgumentException catch handles;
                    // every failure falls back to the raw Country value.
                    RegionInfo ri = new RegionInfo(Country);
                    return City + ", " + ri.DisplayName;
                }
                catch (CultureNotFoundException)
                {
                    return City + ", " + Country;
                }
                catch (ArgumentException)
                {
                    return City + ", " + Country;
                }

            }
        }

        public string CountryName
        {
            get
            {
                try
                {
                    // Uses the same lookup and fallback as CityAndCountryName, without the city.
                    RegionInfo ri = new RegionInfo(Country);
                    return ri.DisplayName;
                }
                catch (CultureNotFoundException)
                {
                    return Country;
                }
                catch (ArgumentException)
                {
                    return Country;
                }

            }
        }

        public string StartDateFormatted
        {
            get
            {
                // Comparing .Date ignores the time of day, and month abbreviations follow the
                // current culture. A multi-day range returns the start with a trailing ' - ' for
                // EndDateFormatted to follow, and drops the start year when both ends share a
                // year, giving 'dd MMM - ' followed by 'dd MMM yyyy'.
                if (this.Start.Date == this.End.Date)
                {
                    return Start.ToString("dd MMM yyyy");
                }
                else
                {
                    if (this.Start.Date.Year == this.End.Date.Year)
                    {
                        return Start.ToString("dd MMM") + " - ";
                    }
                    else
                    {
                        return Start.ToString("dd MMM yyyy") + " - ";
                    }
                }
            }
        }

        public string EndDateFormatted
        {
            get
            {

                // Returns an empty string for a single-day festival, since StartDateFormatted then
                // already carries the full date.
                if (this.Start.Date != this.End.Date)
                {
                    return End.ToString("dd MMM yyyy");
                }
                else
                {
                    return "";
                }

            }
        }

        public string DateFormatted
        {
            get
            {
                if (this.Start.Date != this.End.Date)
                {
                    return this.StartDateFormatted + End.ToString("dd MMM yyyy");
                }
                else
                {
                    return Start.ToString("dd MMM yyyy");
                }

            }
        }


    }
}
