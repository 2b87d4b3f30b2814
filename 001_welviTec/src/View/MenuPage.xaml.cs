/*
 * Builds a nine-entry side menu and moves between pages through the RootPage passed to the
 * constructor. There are three ways in: taps arrive through MenuItemTapped, messages from
 * HomePageViewModel arrive through the subscriptions, and other callers use UpdateSelectedItem.
 * Each path sets the list's SelectedItem and then calls HandleSelection, so the IsSelected flags
 * match it. Taps and messages then await root.NavigateAsync with the entry's MenuType, while
 * UpdateSelectedItem only moves the highlight.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using welviTec.Helpers;
using welviTec.Model;
using welviTec.Resources;
using welviTec.ViewModel;

namespace welviTec.View
{
    public partial class MenuPage : ContentPage
    {
        RootPage root;
        /// <summary>
        /// Positions in this list are fixed by the constructor, and the message handlers index into
        /// it by number.
        /// </summary>
        List<HomeMenuItem> menuItems;

        public MenuPage(RootPage root)
        {
            this.root = root;
            InitializeComponent();
            // Gives the page's bindings a Title, Subtitle and Icon.
            BindingContext = new BaseViewModel(){ Title = "rennozo", Subtitle = "rennozo", Icon = "menu.png"};

            // Only the New Releases entry uses a translated path; the other icons are given as
            // resource names directly.
            var menunewPath = SVGIconPathTranslator.TranslatePath("welviTec.Images.menunew.svg");

            // The entries sit at indexes 0 Home, 1 Releases, 2 UpcomingReleases, 3 Festivals, 4
            // Artists, 5 Playlist, 6 Settings, 7 Help and 8 Logout. Home starts flagged as
            // selected.
            ListViewMenu.ItemsSource = menuItems = new List<HomeMenuItem>
            {
                new HomeMenuItem{ Title = AppResources.Home, MenuType = MenuType.Home, Icon="welviTec.Images.menuhome.svg", IsSelected = true },
                new HomeMenuItem{ Title = AppResources.NewReleases, MenuType = MenuType.Releases, Icon=menunewPath },
                new HomeMenuItem{ Title = AppResources.UpcomingReleases, MenuType = MenuType.UpcomingReleases, Icon="welviTec.Images.menucalendar.svg" },
                new HomeMenuItem{ Title = AppResources.YourTopFestivals, MenuType = MenuType.Festivals, Icon="welviTec.Images.menufestivals.svg" },
                new HomeMenuItem{ Title = AppResources.YourArtists, MenuType = MenuType.Artists, Icon="welviTec.Images.menuartists.svg" },
                new HomeMenuItem{ Title = AppResources.YourPlaylist, MenuType = MenuType.Playlist, Icon="welviTec.Images.menuplaylist.svg" },
                new HomeMenuItem{ Title = AppResources.Settings, MenuType = MenuType.Settings, Icon="welviTec.Images.menusettings.svg" },
                new HomeMenuItem{ Title = AppResources.HelpAndFeedback, MenuType = MenuType.Help, Icon="welviTec.Images.menuhelp.svg" },
                new HomeMenuItem{ Title = AppResources.Logout, MenuType = MenuType.Logout, Icon="welviTec.Images.menulogout.svg" },
            };

            // Each subscription selects a hard-coded index, so reordering the list above changes
            // which entry a message highlights; index 5 here must stay Playlist to match
            // NavigateAsync.
            MessagingCenter.Subscribe<HomePageViewModel> (this, "DisplayPlaylistFromHome", async (sender) => {
                ListViewMenu.SelectedItem = menuItems[5];
                HandleSelection((HomeMenuItem)ListViewMenu.SelectedItem);
                await this.root.NavigateAsync(MenuType.Playlist);
            });

             MessagingCenter.Subscribe<HomePageViewModel> (this, "DisplayReleasesFromHome", async (sender) => {
                ListViewMenu.SelectedItem = menuItems[1];
                HandleSelection((HomeMenuItem)ListViewMenu.SelectedItem);
                await this.root.NavigateAsync(MenuType.Releases);
            });

            MessagingCenter.Subscribe<HomePageViewModel> (this, "DisplayUpcomingReleasesFromHome", async (sender) => {
                ListViewMenu.SelectedItem = menuItems[2];
                HandleSelection((HomeMenuItem)ListViewMenu.SelectedItem);
                await this.root.NavigateAsync(MenuType.UpcomingReleases);
            });

            MessagingCenter.Subscribe<HomePageViewModel> (this, "DisplayArtistsFromHome", async (sender) => {
                ListViewMenu.SelectedItem = menuItems[4];
                HandleSelection((HomeMenuItem)ListViewMenu.SelectedItem);
                await this.root.NavigateAsync(MenuType.Artists);
            });

            MessagingCenter.Subscribe<HomePageViewModel> (this, "DisplayFestivalsFromHome", async (sender) => {
                ListViewMenu.SelectedItem = menuItems[3];
                HandleSelection((HomeMenuItem)ListViewMenu.SelectedItem);
                await this.root.NavigateAsync(MenuType.Festivals);
            });
            
        }

        /// <summary>
        /// Matches on MenuType rather than reference, so the one entry with that type gets true and
        /// every other entry gets false.
        /// </summary>
        private void HandleSelection(HomeMenuItem selectedItem)
        {
            foreach (HomeMenuItem menuItem in menuItems)
            {
                if (menuItem.MenuType == selectedItem.MenuType){
                    menuItem.IsSelected = true;
                } else {
                    menuItem.IsSelected = false;
                }
            }
        }

        public async void MenuItemTapped (object sender, ItemTappedEventArgs e) {
            // A null selection means there is nothing to select or navigate to.
            if(ListViewMenu.SelectedItem == null) {
                return;
            }

            HandleSelection((HomeMenuItem)ListViewMenu.SelectedItem);            
            await root.NavigateAsync(((HomeMenuItem)ListViewMenu.SelectedItem).MenuType);
        }

        /// <summary>
        /// Changes the highlight to match a page reached some other way, and does not navigate.
        /// </summary>
        public void UpdateSelectedItem(Model.MenuType menuType) {
            if (ListViewMenu.SelectedItem == null) {
                // If no entry has this MenuType, FindIndex returns -1 and the indexer throws.
                ListViewMenu.SelectedItem = menuItems[menuItems.FindIndex(m => m.MenuType == menuType)];
                HandleSelection((HomeMenuItem)ListViewMenu.SelectedItem);
                return;
            }
            // Skips the reselect when the highlighted entry already has this type.
            if (((HomeMenuItem)ListViewMenu.SelectedItem).MenuType != menuType) {
                ListViewMenu.SelectedItem = menuItems[menuItems.FindIndex(m => m.MenuType == menuType)];
                HandleSelection((HomeMenuItem)ListViewMenu.SelectedItem);
            }
        }
    }
}
