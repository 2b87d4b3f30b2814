/*
 * A sqlite-net table row that records a festival's chart position, previous position, artist count
 * and dates; the database assigns Id on insert.
 */
using System;
using SQLite;

namespace welviTec.Model
{
    public class FestivalChartPosition
    {

        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public int FestivalId { get; set; }
        public int FesticketId { get; set; }
        public DateTime DateAddedToChart { get; set; }
        public int Position { get; set; }
        public int PreviousPosition { get; set; }
        public int ArtistCount { get; set; }
        public DateTime PositionDate { get; set; }
        
    }
}
