/*
 * Wraps a date whose display text is its abbreviated month and year in the current culture.
 */
using System;

namespace welviTec.Model
{
    public class FestivalChartFilterDate
    {
        public DateTime Date { get; set; }
        public string Display
        {
            get
            {
                return this.Date.ToString("MMM yyyy");
            }
        }
    }
}
