/*
 * Base class for bindable models in which Title, Details and Id raise PropertyChanged only when
 * the assigned value differs, and subclasses reuse the same pattern through SetProperty. Every
 * notification goes through OnPropertyChanged, which reports the calling member's name when none
 * is given.
 */
using System.Runtime.CompilerServices;
using System.ComponentModel;
using System;
using System.Collections.Generic;

namespace welviTec.Model
{
    public class BaseModel : INotifyPropertyChanged
    {
        string title;

        /// <summary>
        /// Gets or sets the title.
        /// </summary>
        /// <value>The title.</value>
        public string Title
        {
            get
            {
                return title;
            }
            set
            {
                // Ordinal comparison means a change in letter case alone counts as a change and
                // raises the event, while two nulls count as equal.
                if (string.Equals(title, value, StringComparison.Ordinal))
                    return;

                title = value;
                OnPropertyChanged();
            }
        }

        string details;

        /// <summary>
        /// Gets or sets the details.
        /// </summary>
        /// <value>The details.</value>
        public string Details
        {
            get
            {
                return details;
            }
            set
            {
                if (string.Equals(details, value, StringComparison.Ordinal))
                    return;

                details = value;
                OnPropertyChanged();
            }
        }

        int id;

        /// <summary>
        /// Gets or sets the identifier.
        /// </summary>
        /// <value>The identifier.</value>
        public int Id
        {
            get
            {
                return id;
            }
            set
            {
                if (id == value)
                    return;

                id = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Compares with the type's default equality comparer, stores the value, runs onChanged and
        /// then raises PropertyChanged, so handlers already see any state that onChanged updated.
        /// When the value is equal, it returns without doing any of this.
        /// </summary>
        protected void SetProperty<T>(ref T backingStore, T value,
            [CallerMemberName] string propertyName = "",
            Action onChanged = null)
        {
            if (EqualityComparer<T>.Default.Equals(backingStore, value))
                return;

            backingStore = value;
            onChanged?.Invoke();
            OnPropertyChanged(propertyName);
        }

        #region INotifyPropertyChanged

        /// <summary>
        /// Occurs when property changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises the property changed event.
        /// </summary>
        /// <param name="propertyName">Property name.</param>
        public void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            // Copying the delegate to a local first means a handler removed between the null check
            // and the call cannot leave a null reference to invoke.
            var changed = PropertyChanged;
            if (changed == null)
                return;

            changed.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
