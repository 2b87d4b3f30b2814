/*
 * Pairs a country code with the text displayed for it.
 */
namespace welviTec.Model
{
    public class FestivalChartFilterCountry
    {
        public string Code { get; set; }
        public string Display { get; set; }
    }

}
