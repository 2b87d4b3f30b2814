/*
 * Bindable view of one festival's chart entry: the festival, its headliners and stage artists, and
 * its chart position and movement. Setters skip unchanged values and also notify the derived
 * properties built from them, so bindings to ArtistList, ArtistCount and the up and down flags
 * refresh when their inputs change. StageArtists must be non-null before ArtistList or ArtistCount
 * is read, and Headliners too when the stage list is empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace welviTec.Model
{
    public class FestivalChartResult : BaseModel
    {
        private Festival _festival;
        public Festival Festival
        {
            get
            {
                return _festival;
            }
            set
            {
                // Festival does not override Equals, so this is a reference comparison, and
                // assigning the same instance again raises nothing.
                if (Equals(_festival, value))
                {
                    return;
                }

                _festival = value;
                OnPropertyChanged("Festival");
            }
        }

        private List<Artist> _headliners;
        public List<Artist> Headliners
        {
            get
            {
                return _headliners;

            }
            set
            {
                // List equality is by reference, so changing the current list in place and
                // assigning it back raises no notifications; refreshing bindings needs a different
                // list instance.
                if (Equals(_headliners, value))
                {
                    return;
                }

                _headliners = value;
                // ArtistList and ArtistCount depend on this list, so they are notified together
                // with it.
                OnPropertyChanged("ArtistList");
                OnPropertyChanged("ArtistCount");
                OnPropertyChanged("Headliners");
            }

        }

        private List<Artist> _stageArtists;
        public List<Artist> StageArtists
        {
            get
            {
                return _stageArtists;
            }
            set
            {
                if (Equals(_stageArtists, value))
                {
                    return;
                }

                _stageArtists = value;
                OnPropertyChanged("ArtistList");
                OnPropertyChanged("ArtistCount");
                OnPropertyChanged("StageArtists");
            }
            
        }

        public List<Artist> ArtistList
        {
            get
            {
                // Stage artists take precedence, and headliners are used only when the stage list
                // is empty.
                if (this.StageArtists.Count == 0)
                {
                    return this.Headliners;
                }
                else
                {
                    return this.StageArtists;
                }
            }
        }

        private int? _artistCount;
        public int? ArtistCount
        {
            get
            {
                // An explicitly set value wins; while the backing field is null, the count is
                // computed from the lists.
                if (_artistCount == null)
                {
                    if (this.StageArtists.Count == 0)
                    {
                        return this.Headliners.Count;
                    }
                    else
                    {

                        // Grouping by ArtistId counts distinct artists, so an artist with several
                        // stage slots counts once: ids 4, 4 and 9 give 2. Headliners are counted
                        // without this deduplication.
                        return this.StageArtists.GroupBy(g => g.ArtistId).Select(s => s.FirstOrDefault()).Count();
                    }
                }
                else
                {
                    return _artistCount;
                }
            }
            set
            {
                // object.Equals on the boxed nullables treats two nulls as equal; assigning null
                // brings back the computed count.
                if (Equals(_artistCount, value))
                {
                    return;
                }

                _artistCount = value;
                OnPropertyChanged("ArtistCount");
            }
        }

        private bool _newFestival;
        public bool NewFestival
        {
            get
            {
                return _newFestival;
            }
            set
            {
                if (_newFestival == value)
                    return;

                _newFestival = value;
                OnPropertyChanged();
            }
        }
        private int _chartPosition;
        public int ChartPosition
        {
            get
            {
                return _chartPosition;
            }
            set
            {
                if (_chartPosition == value)
                    return;

                _chartPosition = value;
                OnPropertyChanged();
            }
        }

        private int _chartPositionChange;
        public int ChartPositionChange
        {
            get
            {
                return _chartPositionChange;
            }
            set
            {
                if (_chartPositionChange == value)
                    return;

                _chartPositionChange = value;
                OnPropertyChanged();
                // The up and down flags are derived from this value, so each needs its own
                // notification.
                OnPropertyChanged("ChartPositionChangeUp");
                OnPropertyChanged("ChartPositionChangeDown");
            }
        }
        public bool ChartPositionChangeUp
        {
            get
            {
                // A positive change sets only the up flag, a negative one only the down flag, and
                // zero sets neither.
                if (this.ChartPositionChange > 0)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }
        public bool ChartPositionChangeDown
        {
            get
            {
                if (this.ChartPositionChange < 0)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }


        private DateTime _chartDateAdded;
        public DateTime ChartDateAdded
        {
            get
            {
                return _chartDateAdded;
            }
            set
            {
                // DateTime equality compares ticks and ignores Kind, so a value that differs only
                // in Kind raises nothing.
                if (Equals(_chartDateAdded, value))
                {
                    return;
                }

                _chartDateAdded = value;
                OnPropertyChanged("ChartDateAdded");
                OnPropertyChanged("ChartDateAddedFormatted");

            }
        }

        private bool _positionInfoLoaded;
        public bool PositionInfoLoaded
        {
            get
            {
                return _positionInfoLoaded;
            }
            set
            {
                if (_positionInfoLoaded == value)
                {
                    return;
                }

                _positionInfoLoaded = value;
                OnPropertyChanged("PositionInfoLoaded");
            }
        }
    }
}
