/*
 * Bindable menu entry that adds an icon, a menu type and a selection flag to BaseModel's title,
 * details and id. Each of these raises PropertyChanged only on an actual change.
 */
using System.Reflection;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace welviTec.Model
{
    public class HomeMenuItem : BaseModel
    {

        string icon;

        /// <summary>
        /// Gets or sets the icon.
        /// </summary>
        /// <value>The icon.</value>
        public string Icon
        {
            get
            {
                return icon;
            }
            set
            {
                // Ordinal comparison, so icon names that differ only in letter case count as
                // different.
                if (string.Equals(icon, value, System.StringComparison.Ordinal))
                    return;

                icon = value;
                OnPropertyChanged();
            }
        }

        private MenuType menuType;

        /// <summary>
        /// Gets or sets the type of the menu.
        /// </summary>
        /// <value>The type of the menu.</value>
        public MenuType MenuType
        {
            get
            {
                return menuType;
            }
            set
            {
                if (menuType == value)
                    return;

                menuType = value;
                OnPropertyChanged();
            }
        }

        public HomeMenuItem()
        {
            // Sets the default menu type through the property; nothing is subscribed yet, so no
            // handler runs.
            MenuType = MenuType.Home;
        }

        bool _isSelected;
        public bool IsSelected
        {
            get
            {
                return _isSelected; 
            }
            set
            {
                if (_isSelected == value)
                    return;

                _isSelected = value;
                OnPropertyChanged();
            }
        }

        public Assembly SvgAssembly
        {
            get
            {
                // Returns the assembly that defines App, found by reflection on every read, and
                // exposes it under the SvgAssembly name for bindings.
                return typeof(App).GetTypeInfo().Assembly;
            }
        }
       
    }

}
