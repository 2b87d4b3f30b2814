/*
 * Pairs a number of days with the text displayed for it.
 */
namespace welviTec.Model
{
    public class FestivalChartFilterDateAdded
    {
        public int Days { get; set; }
        public string Display { get; set; }
    }

    
}
