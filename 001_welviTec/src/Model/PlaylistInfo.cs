/*
 * Bindable description of a playlist: its provider id, name, creation date, track count and
 * whether it exists. It implements INotifyPropertyChanged itself rather than deriving from
 * BaseModel. Each setter returns early on an equal value, and otherwise stores the value and
 * raises PropertyChanged with the property name taken from nameof.
 */
using System;
using System.ComponentModel;

namespace welviTec.Model
{
    public class PlaylistInfo : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        string _providerId;

        public string ProviderId
        {
            get
            {
                return _providerId;
            }
            set
            {
                // Ordinal comparison, so a change in letter case alone is a change, while two
                // nulls are equal and raise nothing.
                if (string.Equals(_providerId, value, StringComparison.Ordinal))
                    return;

                _providerId = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(ProviderId)));
            }
        }

        string _name;

        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                if (string.Equals(_name, value, StringComparison.Ordinal))
                    return;

                _name = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Name)));
            }
        }

        DateTime? _dateCreated;

        public DateTime? DateCreated
        {
            get
            {
                return _dateCreated;
            }
            set
            {
                // Static object.Equals on the boxed nullables: two nulls are equal, and two
                // DateTimes are equal when their ticks match.
                if (Equals(_dateCreated, value))
                    return;

                _dateCreated = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(DateCreated)));
            }
        }

        int _numberOfTracks;

        public int NumberOfTracks
        {
            get
            {
                return _numberOfTracks;
            }
            set
            {
                if (_numberOfTracks == value)
                    return;

                _numberOfTracks = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(NumberOfTracks)));
            }
        }

        bool _exists;

        public bool Exists
        {
            get
            {
                return _exists;
            }
            set
            {
                if (_exists == value)
                    return;

                _exists = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Exists)));
            }
        }

        /// <summary>
        /// Protected so that derived types can raise notifications. Copying the delegate to a local
        /// keeps a handler removed mid-call from leaving a null to invoke, and ?. skips the call
        /// when nobody is subscribed.
        /// </summary>
        protected void OnPropertyChanged(PropertyChangedEventArgs args)
        {
            var handler = PropertyChanged;
            handler?.Invoke(this, args);
        }
    }
}
