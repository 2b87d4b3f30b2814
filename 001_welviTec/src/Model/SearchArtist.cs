/*
 * Holds one artist as shown in search results and offers both raw values and display-ready
 * properties for data binding. Each settable property writes its backing field only when the new
 * value differs, then calls OnPropertyChanged for every computed property that reads it and
 * finally for itself. This keeps bound labels, flags, icon path and color in step. Computed
 * properties keep no state of their own. They build text from the counts through AppResources
 * strings and pick icon, state and color from UserArtist combined with DeleteFlag.
 */
namespace welviTec.Model {
    using welviTec.Resources;
    using System.ComponentModel.DataAnnotations;
    
    public class SearchArtist: BaseModel {
        
        private string _providerArtistId;
        
        private string _name;
        
        private string _image;
        
        private int _followers;
        
        private int _releasesInLastMonth;
        
        private int _upcomingReleases;
        
        private int _festivalCount;
        
        private bool _userArtist;
        
        private bool _deleteFlag;
        
        public string ProviderArtistId {
            get {
                return this._providerArtistId;
            }
            set {
                // Ordinal comparison treats two nulls as equal, so assigning null over null or the
                // same text again raises no notification.
                if ((string.Equals(this._providerArtistId, value, System.StringComparison.Ordinal) != true)) {
                    this._providerArtistId = value;
                    this.OnPropertyChanged("ProviderArtistId");
                }
            }
        }
        
        public string Name {
            get {
                return this._name;
            }
            set {
                if ((string.Equals(this._name, value, System.StringComparison.Ordinal) != true)) {
                    this._name = value;
                    this.OnPropertyChanged("Name");
                }
            }
        }
        
        public string Image {
            get {
                return this._image;
            }
            set {
                if ((string.Equals(this._image, value, System.StringComparison.Ordinal) != true)) {
                    this._image = value;
                    // ImageSource is derived from Image, so it is notified too; otherwise a
                    // binding to ImageSource would keep showing the fallback image.
                    this.OnPropertyChanged("ImageSource");
                    this.OnPropertyChanged("Image");
                }
            }
        }
        
        public int Followers {
            get {
                return this._followers;
            }
            set {
                if ((this._followers != value)) {
                    this._followers = value;
                    // FollowersLabel reads Followers and would stay stale without this extra
                    // notification.
                    this.OnPropertyChanged("FollowersLabel");
                    this.OnPropertyChanged("Followers");
                }
            }
        }
        
        public int ReleasesInLastMonth {
            get {
                return this._releasesInLastMonth;
            }
            set {
                if ((this._releasesInLastMonth != value)) {
                    this._releasesInLastMonth = value;
                    // Both HasReleases and ReleasesInLastMonthLabel read this count, so each is
                    // refreshed with it.
                    this.OnPropertyChanged("HasReleases");
                    this.OnPropertyChanged("ReleasesInLastMonthLabel");
                    this.OnPropertyChanged("ReleasesInLastMonth");
                }
            }
        }
        
        public int UpcomingReleases {
            get {
                return this._upcomingReleases;
            }
            set {
                if ((this._upcomingReleases != value)) {
                    this._upcomingReleases = value;
                    // UpcomingReleases feeds four computed properties, including
                    // ReleasesInLastMonthLabel, whose text depends on both counts.
                    this.OnPropertyChanged("HasReleases");
                    this.OnPropertyChanged("ReleasesInLastMonthLabel");
                    this.OnPropertyChanged("HasUpcomingReleases");
                    this.OnPropertyChanged("UpcomingReleasesLabel");
                    this.OnPropertyChanged("UpcomingReleases");
                }
            }
        }
        
        public int FestivalCount {
            get {
                return this._festivalCount;
            }
            set {
                if ((this._festivalCount != value)) {
                    this._festivalCount = value;
                    // PlayingFestivals and FestivalCountLabel are both derived from FestivalCount.
                    this.OnPropertyChanged("PlayingFestivals");
                    this.OnPropertyChanged("FestivalCountLabel");
                    this.OnPropertyChanged("FestivalCount");
                }
            }
        }
        
        public bool UserArtist {
            get {
                return this._userArtist;
            }
            set {
                if ((this._userArtist != value)) {
                    this._userArtist = value;
                    // The icon, state text and state color all combine UserArtist with DeleteFlag,
                    // so both setters notify the same three properties.
                    this.OnPropertyChanged("UserArtistIconPath");
                    this.OnPropertyChanged("UserArtistState");
                    this.OnPropertyChanged("UserArtistStateColor");
                    this.OnPropertyChanged("UserArtist");
                }
            }
        }
        
        public bool DeleteFlag {
            get {
                return this._deleteFlag;
            }
            set {
                if ((this._deleteFlag != value)) {
                    this._deleteFlag = value;
                    // Mirrors the UserArtist setter, because DeleteFlag changes only the look of
                    // artists that already have UserArtist set.
                    this.OnPropertyChanged("UserArtistIconPath");
                    this.OnPropertyChanged("UserArtistState");
                    this.OnPropertyChanged("UserArtistStateColor");
                    this.OnPropertyChanged("DeleteFlag");
                }
            }
        }
        
        public string ImageSource {
            get {
                // Only null falls back to the bundled placeholder name; an empty string is
                // returned unchanged.
                if ((this.Image == null)) {
                    return "noimage.png";
                }
                return this.Image;
            }
        }
        
        public string FollowersLabel {
            get {
                // An exact count of 1 uses the singular resource, so 1 gives "1 " plus
                // AppResources.Follower. Zero and negative counts take the plural branch.
                if ((this.Followers == 1)) {
                    return (this.Followers.ToString() + (" " + AppResources.Follower));
                }
                // The "n0" format adds group separators and no decimals for the current culture,
                // so 12345 becomes "12,345" under an en-US culture.
                return (string.Format("{0:n0}", this.Followers) + (" " + AppResources.Followers));
            }
        }
        
        public bool HasReleases {
            get {
                // True if either count is positive; with both at 0 the release section has nothing
                // to show.
                if (((this.ReleasesInLastMonth > 0) 
                            || (this.UpcomingReleases > 0))) {
                    return true;
                }
                else {
                    return false;
                }
            }
        }
        
        public string ReleasesInLastMonthLabel {
            get {
                // The label picks one of four cases from the two counts, and it goes through them
                // in this order.
                if (((this.ReleasesInLastMonth > 0) 
                            && (this.UpcomingReleases > 0))) {
                    if ((this.ReleasesInLastMonth == 1)) {
                        // With exactly one recent release and some upcoming ones, the
                        // single-release text is joined with ", " to the upcoming count. For
                        // example, 1 and 3 give the single text, a comma, and
                        // UpcomingReleaseTotalBasic formatted with 3.
                        return (AppResources.HomeReleaseTotalTextSingle + (", " 
                                    + string.Format(AppResources.UpcomingReleaseTotalBasic, this.UpcomingReleases)));
                    }
                    else {
                        // With more than one recent release, only the recent count is formatted
                        // here, for example 4 recent and 2 upcoming gives HomeReleaseTotalText
                        // with 4.
                        return string.Format(AppResources.HomeReleaseTotalText, this.ReleasesInLastMonth);
                    }
                }
                else {
                    // Recent releases only: singular text for 1, otherwise the count is formatted
                    // into HomeReleaseTotalText.
                    if (((this.ReleasesInLastMonth > 0) 
                                && (this.UpcomingReleases == 0))) {
                        if ((this.ReleasesInLastMonth == 1)) {
                            return AppResources.HomeReleaseTotalTextSingle;
                        }
                        else {
                            return string.Format(AppResources.HomeReleaseTotalText, this.ReleasesInLastMonth);
                        }
                    }
                    else {
                        // Upcoming releases only: the artist-specific upcoming resources are used,
                        // with the same singular case for 1.
                        if (((this.ReleasesInLastMonth == 0) 
                                    && (this.UpcomingReleases > 0))) {
                            if ((this.UpcomingReleases == 1)) {
                                return AppResources.ArtistUpcomingReleaseTotalTextSingle;
                            }
                            else {
                                return string.Format(AppResources.ArtistUpcomingReleaseTotalText, this.UpcomingReleases);
                            }
                        }
                        else {
                            // Reached when neither count is positive, including negative values,
                            // so the label is empty.
                            return "";
                        }
                    }
                }
            }
        }
        
        public bool HasUpcomingReleases {
            get {
                if ((this.UpcomingReleases > 0)) {
                    return true;
                }
                else {
                    return false;
                }
            }
        }
        
        public string UpcomingReleasesLabel {
            get {
                // Only 1 takes the singular text, so 0 is formatted as a plural count. Callers can
                // check HasUpcomingReleases to hide that case.
                if ((this.UpcomingReleases == 1)) {
                    return AppResources.ArtistUpcomingReleaseTotalTextSingle;
                }
                return string.Format(AppResources.ArtistUpcomingReleaseTotalText, this.UpcomingReleases);
            }
        }
        
        public bool PlayingFestivals {
            get {
                if ((this.FestivalCount > 0)) {
                    return true;
                }
                return false;
            }
        }
        
        public string FestivalCountLabel {
            get {
                // Same singular and plural split as the other labels. A count of 0 yields the
                // multi-count text with 0, and PlayingFestivals tells whether anything applies.
                if ((this.FestivalCount == 1)) {
                    return AppResources.SearchArtistFestivalCountSingle;
                }
                return string.Format(AppResources.SearchArtistFestivalCountMulti, this.FestivalCount);
            }
        }
        
        public string UserArtistIconPath {
            get {
                // Three states come from two flags. Both set gives the inactive icon. UserArtist
                // alone gives the active icon. Without UserArtist the icon is the transparent one,
                // whatever DeleteFlag holds.
                if ((this.UserArtist && this.DeleteFlag)) {
                    return "welviTec.Images.inactiveartists.svg";
                }
                else {
                    if (this.UserArtist) {
                        return "welviTec.Images.artists.svg";
                    }
                    else {
                        return "welviTec.Images.transparent.svg";
                    }
                }
            }
        }
        
        public string UserArtistState {
            get {
                if ((this.UserArtist && this.DeleteFlag)) {
                    // Follows the same three-way split as the icon, returning empty text for
                    // artists without UserArtist.
                    return AppResources.Inactive;
                }
                else {
                    if (this.UserArtist) {
                        return AppResources.Active;
                    }
                    else {
                        return "";
                    }
                }
            }
        }
        
        public string UserArtistStateColor {
            get {
                // The color strings follow the same three states as the icon and the state text,
                // so all three stay consistent for a given pair of flags.
                if ((this.UserArtist && this.DeleteFlag)) {
                    return "#525a5c";
                }
                else {
                    if (this.UserArtist) {
                        return "#bf654d";
                    }
                    else {
                        return "#8b9eaf";
                    }
                }
            }
        }
    }
}
