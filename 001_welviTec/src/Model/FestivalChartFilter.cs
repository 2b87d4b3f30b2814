/*
 * Holds festival chart filter choices: a country, an artist, a search term and a date range. The
 * date setters keep FromDate no later than ToDate by swapping the two whenever a new bound would
 * cross the other.
 */
using System;

namespace welviTec.Model
{
    public class FestivalChartFilter
    {
        public string Country { get; set; }

        private DateTime? _fromDate;
        public DateTime? FromDate
        {
            get
            {
                return _fromDate;
            }
            set
            {
                if (this.ToDate == null)
                {
                    _fromDate = value;
                }
                else
                {
                    // A null value compares as false here and is stored as is. Otherwise, with
                    // ToDate on day 10, setting FromDate to day 20 leaves FromDate on day 10 and
                    // ToDate on day 20.
                    if (value > this.ToDate)
                    {
                        _fromDate = _toDate;
                        _toDate = value;
                    }
                    else
                    {
                        _fromDate = value;
                    }

                }

            }
        }

        private DateTime? _toDate;
        public DateTime? ToDate
        {
            get
            {
                return _toDate;
            }
            set
            {
                if (this.FromDate == null)
                {
                    _toDate = value;
                }
                else
                {
                    // Mirrors the FromDate rule: a value earlier than FromDate becomes the new
                    // FromDate, and the old FromDate becomes ToDate.
                    if (value < FromDate)
                    {
                        _toDate = _fromDate;
                        _fromDate = value;
                    }
                    else
                    {
                        _toDate = value;
                    }

                }
            }
        }

        public string ArtistSearchTerm { get; set; }

        public Artist Artist { get; set; }
        public string ArtistName
        {
            get
            {
                if (this.Artist == null)
                {
                    return "";
                }
                else
                {
                    return this.Artist.Name;
                }

            }
        }
    }
}
