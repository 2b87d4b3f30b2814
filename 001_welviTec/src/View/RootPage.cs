/*
 * Drives the app's menu-based navigation, with a side menu as the master pane and a navigation
 * stack as the detail. Each menu choice creates its page on first use and caches it by menu type,
 * so later visits reuse the same instance. The constructor builds the menu, sets a title binding
 * and opens the home page. NavigateAsync then pushes cached pages, keeping each one only once in
 * the detail stack.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using welviTec.Model;
using welviTec.ViewModel;
using Xamarin.Forms;

namespace welviTec.View
{
    public class RootPage : MasterDetailPage
    {
        #region fields

        /// <summary>
        /// Cache of created pages, one per menu type. Entries are never removed here, so a page
        /// keeps its state between visits.
        /// </summary>
        private Dictionary<MenuType, Page> pages;

        /// <summary>
        /// Built with a reference to this page and used as the master pane.
        /// </summary>
        public MenuPage RootMenu;

        #endregion

        #region properties

        private Dictionary<MenuType, Page> Pages
        {
            get { return pages; }
            set
            {
                // Skips the change notification when the same dictionary is assigned again.
                if (Equals(pages, value))
                {
                    return;
                }

                pages = value;
                OnPropertyChanged(nameof(Pages));
            }
        }

        #endregion

        public RootPage()
        {
            Pages = new Dictionary<MenuType, Page>();

            RootMenu = new MenuPage(this);

            Master = RootMenu;
            BindingContext = new BaseViewModel { Title = "rennozo", Icon = "menu.png" };
            // Not awaited because constructors cannot be async. With the cache holding only Home,
            // this path sets Detail without any await, so it finishes before the constructor
            // returns.
            NavigateAsync(MenuType.Home);
        }

        public async Task NavigateAsync(MenuType id)
        {
            // Pages are created lazily, on the first choice of each menu type.
            if (!Pages.ContainsKey(id))
            {
                switch (id)
                {
                    case MenuType.Home:
                        Pages.Add(id, new HomePage());
                        break;
                    case MenuType.Festivals:
                        Pages.Add(id, new FestivalChartPage());
                        break;
                    case MenuType.Releases:
                        Pages.Add(id, new ReleaseListPage());
                        break;
                    case MenuType.UpcomingReleases:
                        Pages.Add(id, new UpcomingReleasesPage());
                        break;
                    case MenuType.Artists:
                        Pages.Add(id, new ArtistListPage());
                        break;
                    case MenuType.Playlist:
                        Pages.Add(id, new PlaylistPage());
                        break;
                    case MenuType.Settings:
                        Pages.Add(id,new SettingsPage());
                        break;
                    case MenuType.Help:
                        Pages.Add(id, new HelpPage());
                        break;
                    case MenuType.Logout:
                        Pages.Add(id, new LogoutPage());
                        break;
                }
            }

            var newPage = Pages[id];

            if (newPage == null)
                return;



            // The first page chosen becomes the root of a new navigation page, once: while it is
            // the only page, choosing it again only closes the menu. Every later choice pushes onto
            // that same stack.
            if (Pages.Count == 1)
            {
                if (Detail == null)
                    Detail = new Controls.CustomNavigationPage(newPage);
            }
            else
            {
                //only one instance of the item should be allowed in the backstack
                //if the new page is the same as the last, abort pushing.
                if (Equals(Detail.Navigation.NavigationStack.LastOrDefault(), newPage))
                    return;
                // Removing an earlier occurrence first keeps a single instance in the stack. For
                // example, with Home, Releases, Artists, choosing Releases gives Home, Artists,
                // Releases.
                if (Detail.Navigation.NavigationStack.Contains(newPage))
                    Detail.Navigation.RemovePage(newPage);
                await Detail.Navigation.PushAsync(newPage);
            }

            // Closes the menu after a choice on phones. On tablets it is left as it is.
            if (Device.Idiom != TargetIdiom.Tablet)
                IsPresented = false;
        }

    }
}
