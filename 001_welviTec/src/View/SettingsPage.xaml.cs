/*
 * Builds the settings screen entirely in code and drives it from a SettingsPageViewModel, which is
 * set as binding context only after the view tree exists. The root grid stacks, in draw order, a
 * background image, the scrollable settings with a save button, a confirmation panel for newly
 * connected users, and a busy indicator on top. The visibility of these layers follows view-model
 * flags such as SettingsVisible, NewUserInd and IsBusy. The continue button hides the confirmation
 * panel directly and turns SettingsVisible on. Page appearance events are forwarded to the
 * view-model.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using welviTec.ViewModel;
using SvgImage = welviTec.Images.SvgImage;
using TranslateExtension = welviTec.Resources.TranslateExtension;

namespace welviTec.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsPage : ContentPage
    {
        static readonly Color AccentColor = Color.FromHex("#7291A3");
        /// <summary>
        /// ARGB hex with a low alpha: a faint white tint for dividers and backgrounds.
        /// </summary>
        static readonly Color DividerColor = Color.FromHex("#0CFFFFFF");

        Grid settingsGridCont;
        Grid settingsGrid;
        Switch addToPlaylistSwitch;
        Picker cleanUpPlaylistPicker;
        Grid newUserGrid;
        StackLayout newUserStackLayout;
        Button continueButton;
        ActivityIndicator settingsBusyIndicator;

        /// <summary>
        /// Null whenever the binding context is not a SettingsPageViewModel, which is why the
        /// lifecycle overrides check it.
        /// </summary>
        SettingsPageViewModel viewModel => BindingContext as SettingsPageViewModel;

        public SettingsPage()
        {
            InitializeComponent();
            BindingContext = new SettingsPageViewModel();
        }

        public SettingsPage(bool newUser)
        {
            InitializeComponent();
            BindingContext = new SettingsPageViewModel(newUser);
        }

        async void OnNotificationSettingsTapped(object sender, System.EventArgs e)
        {
            await Navigation.PushAsync(new NotificationSettingsPage());
        }

        async void OnNewReleaseSettingsTapped(object sender, System.EventArgs e)
        {
            await Navigation.PushAsync(new NewReleaseSettingsPage());
        }

        /// <summary>
        /// Hides the "account connected" panel (NewUserInd stays true for the setup texts) and
        /// shows the settings.
        /// </summary>
        void OnContinueButtonClicked(object sender, System.EventArgs e)
        {
            newUserGrid.IsVisible = false;
            viewModel.SettingsVisible = true;
        }

        /// <summary>
        /// Creates every control and binding by hand. The settings grid uses a 78:22 star split, so
        /// texts sit on the left and switches on the right. The clean-up picker row is driven both
        /// by its UserConfig.AddToPlaylist binding and by triggers on the playlist switch's
        /// IsToggled.
        /// </summary>
        void InitializeComponent()
        {
            var uppercaseConverter = new Helpers.UppercaseConverter();
            var booleanNegationConverter = new Helpers.BooleanNegationConverter();
            this.Resources = new ResourceDictionary();
            this.Resources.Add("UppercaseConverter", uppercaseConverter);
            this.Resources.Add("BooleanNegationConverter", booleanNegationConverter);

            Title = Translate("Settings");
            Icon = "dummyicon.png";
            BackgroundColor = Color.FromHex("#1F2E3B");

            var rootGrid = new Grid();

            var backgroundImage = new Image { Aspect = Aspect.AspectFill };
            backgroundImage.SetBinding(Image.SourceProperty, "BackgroundImage");
            rootGrid.Children.Add(backgroundImage);

            settingsGridCont = new Grid();
            settingsGridCont.RowSpacing = 0;
            settingsGridCont.SetBinding(IsVisibleProperty, "SettingsVisible");
            settingsGridCont.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            settingsGridCont.RowDefinitions.Add(new RowDefinition { Height = new GridLength(83) });

            var scrollView = new ScrollView();
            Grid.SetRow(scrollView, 0);

            settingsGrid = new Grid { HorizontalOptions = LayoutOptions.FillAndExpand, RowSpacing = 0 };
            settingsGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            settingsGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            settingsGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            settingsGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            settingsGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            settingsGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            settingsGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            settingsGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(17) });
            settingsGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            settingsGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });
            settingsGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            settingsGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });
            settingsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(78, GridUnitType.Star) });
            settingsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(22, GridUnitType.Star) });

            // Heading shown to users who have just connected their account
            var newUserHeader = new StackLayout
            {
                Spacing = 0,
                VerticalOptions = LayoutOptions.StartAndExpand,
                BackgroundColor = DividerColor
            };
            Grid.SetRow(newUserHeader, 0);
            Grid.SetColumnSpan(newUserHeader, 2);
            newUserHeader.SetBinding(IsVisibleProperty, "NewUserInd");
            newUserHeader.Children.Add(new Label
            {
                Text = Translate("SettingsNewUserHeading"),
                Margin = new Thickness(16),
                FontSize = 21,
                FontAttributes = FontAttributes.None,
                TextColor = Color.White,
                HorizontalTextAlignment = TextAlignment.Start
            });
            newUserHeader.Children.Add(new BoxView { Color = Color.FromHex("#19FFFFFF"), HeightRequest = 1 });
            settingsGrid.Children.Add(newUserHeader);

            // Saved music
            var savedMusicStack = new StackLayout
            {
                VerticalOptions = LayoutOptions.StartAndExpand,
                Padding = new Thickness(16, 20, 0, 8)
            };
            Grid.SetRow(savedMusicStack, 1);
            Grid.SetColumn(savedMusicStack, 0);
            savedMusicStack.Children.Add(CreateHeadingLabel("SettingsSavedMusicLabel"));
            var savedMusicDesc = CreateDescriptionLabel("SettingsSavedMusicDesc");
            savedMusicDesc.SetBinding(IsVisibleProperty, new Binding("NewUserInd", converter: booleanNegationConverter));
            savedMusicStack.Children.Add(savedMusicDesc);
            var savedMusicDescNewUser = CreateDescriptionLabel("SettingsSavedMusicDescNewUser");
            savedMusicDescNewUser.SetBinding(IsVisibleProperty, "NewUserInd");
            savedMusicStack.Children.Add(savedMusicDescNewUser);
            settingsGrid.Children.Add(savedMusicStack);

            settingsGrid.Children.Add(CreateSettingSwitch("UserConfig.SearchSavedTracks", 1, new Thickness(16, 20, 16, 8)));

            settingsGrid.Children.Add(CreateDivider(2, new Thickness(16, 12, 16, 10)));

            // Playlist
            var playlistStack = new StackLayout
            {
                VerticalOptions = LayoutOptions.StartAndExpand,
                Padding = new Thickness(16, 8, 0, 8)
            };
            Grid.SetRow(playlistStack, 3);
            Grid.SetColumn(playlistStack, 0);
            playlistStack.Children.Add(CreateHeadingLabel("SettingsPlaylistLabel"));
            playlistStack.Children.Add(CreateDescriptionLabel("SettingsPlaylistDesc"));
            var playlistDescNewUser = new Label
            {
                Text = Translate("SettingsPlaylistDescNewUser"),
                FontSize = 11,
                TextColor = Color.FromHex("#4D6D80"),
                HorizontalTextAlignment = TextAlignment.Start,
                Margin = new Thickness(0, 4, 0, 2),
                FontAttributes = FontAttributes.Italic
            };
            playlistDescNewUser.SetBinding(IsVisibleProperty, "NewUserInd");
            playlistStack.Children.Add(playlistDescNewUser);
            settingsGrid.Children.Add(playlistStack);

            addToPlaylistSwitch = CreateSettingSwitch("UserConfig.AddToPlaylist", 3, new Thickness(16, 8, 16, 8));
            settingsGrid.Children.Add(addToPlaylistSwitch);

            // Playlist clean-up, only shown while adding to the playlist is on
            var cleanUpStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetRow(cleanUpStack, 4);
            Grid.SetColumn(cleanUpStack, 0);
            Grid.SetColumnSpan(cleanUpStack, 2);
            cleanUpStack.SetBinding(IsVisibleProperty, "UserConfig.AddToPlaylist");
            if (Device.RuntimePlatform == Device.iOS)
                cleanUpStack.Padding = new Thickness(16, 0, 20, 8);
            else if (Device.RuntimePlatform == Device.Android)
                cleanUpStack.Padding = new Thickness(16, 0, 16, 8);

            var shownTrigger = new DataTrigger(typeof(StackLayout))
            {
                Binding = new Binding("IsToggled", source: addToPlaylistSwitch),
                Value = true
            };
            shownTrigger.Setters.Add(new Setter { Property = IsVisibleProperty, Value = true });
            cleanUpStack.Triggers.Add(shownTrigger);

            var hiddenTrigger = new DataTrigger(typeof(StackLayout))
            {
                Binding = new Binding("IsToggled", source: addToPlaylistSwitch),
                Value = false
            };
            hiddenTrigger.Setters.Add(new Setter { Property = IsVisibleProperty, Value = false });
            cleanUpStack.Triggers.Add(hiddenTrigger);

            var cleanUpLabel = new Label
            {
                Text = Translate("SettingsCleanUpPlaylistLabel"),
                FontSize = 15,
                FontAttributes = FontAttributes.None,
                TextColor = Color.White,
                HorizontalOptions = LayoutOptions.StartAndExpand
            };
            if (Device.RuntimePlatform == Device.iOS)
                cleanUpLabel.VerticalTextAlignment = TextAlignment.Center;
            cleanUpStack.Children.Add(cleanUpLabel);

            cleanUpPlaylistPicker = new Picker
            {
                Title = Translate("SettingsCleanUpPlaylistOptionsTitle"),
                TextColor = Color.FromHex("#3FFFFFFF"),
                HorizontalOptions = LayoutOptions.End,
                ItemDisplayBinding = new Binding("Display")
            };
            cleanUpPlaylistPicker.SetBinding(Picker.ItemsSourceProperty, "CleanUpPlaylistOptionList");
            cleanUpPlaylistPicker.SetBinding(Picker.SelectedItemProperty, "SelectedCleanUpPlaylistOption");
            if (Device.RuntimePlatform == Device.iOS)
                cleanUpPlaylistPicker.BackgroundColor = DividerColor;
            cleanUpStack.Children.Add(cleanUpPlaylistPicker);
            settingsGrid.Children.Add(cleanUpStack);

            settingsGrid.Children.Add(CreateDivider(5, new Thickness(16, 10, 16, 10)));

            // Follow artists
            var followStack = new StackLayout
            {
                VerticalOptions = LayoutOptions.StartAndExpand,
                Padding = new Thickness(16, 8, 0, 8)
            };
            Grid.SetRow(followStack, 6);
            Grid.SetColumn(followStack, 0);
            followStack.Children.Add(CreateHeadingLabel("SettingsFollowLabel"));
            followStack.Children.Add(CreateDescriptionLabel("SettingsFollowDesc"));
            settingsGrid.Children.Add(followStack);

            settingsGrid.Children.Add(CreateSettingSwitch("UserConfig.FollowAddedArtists", 6, new Thickness(16, 8, 16, 8)));

            var notificationDivider = CreateDivider(7, new Thickness(16, 16, 16, 0));
            notificationDivider.SetBinding(IsVisibleProperty, "NotificationSettingsVisible");
            settingsGrid.Children.Add(notificationDivider);

            // Notification settings link
            var notificationStack = new StackLayout
            {
                Padding = new Thickness(0),
                Margin = new Thickness(16, 0, 16, 0),
                Orientation = StackOrientation.Horizontal,
                Spacing = 0
            };
            Grid.SetRow(notificationStack, 8);
            Grid.SetColumnSpan(notificationStack, 2);
            notificationStack.SetBinding(IsVisibleProperty, "NotificationSettingsVisible");
            var notificationTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            notificationTap.Tapped += OnNotificationSettingsTapped;
            notificationStack.GestureRecognizers.Add(notificationTap);
            notificationStack.Children.Add(CreateLinkLabel("NotificationSettings"));
            var notificationIcon = new SvgImage
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 17,
                HeightRequest = 23,
                Margin = new Thickness(0, 0, 3, 0)
            };
            notificationIcon.SetValue(SvgImage.ResourceIdProperty, "welviTec.Images.settingsnotifications.svg");
            notificationStack.Children.Add(notificationIcon);
            settingsGrid.Children.Add(notificationStack);

            var releaseDivider = CreateDivider(9, new Thickness(16, 0));
            releaseDivider.SetBinding(IsVisibleProperty, new Binding("NewUserInd", converter: booleanNegationConverter));
            settingsGrid.Children.Add(releaseDivider);

            // New release settings link
            var newReleaseStack = new StackLayout
            {
                Padding = new Thickness(16, 0, 16, 0),
                Margin = new Thickness(0),
                Orientation = StackOrientation.Horizontal,
                Spacing = 0
            };
            Grid.SetRow(newReleaseStack, 10);
            Grid.SetColumnSpan(newReleaseStack, 2);
            newReleaseStack.SetBinding(IsVisibleProperty, new Binding("NewUserInd", converter: booleanNegationConverter));
            var newReleaseTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            newReleaseTap.Tapped += OnNewReleaseSettingsTapped;
            newReleaseStack.GestureRecognizers.Add(newReleaseTap);
            newReleaseStack.Children.Add(CreateLinkLabel("NewReleaseSettings"));
            var newReleaseIcon = new SvgImage
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 23,
                HeightRequest = 23,
                Margin = new Thickness(0)
            };
            newReleaseIcon.SetValue(SvgImage.ResourceIdProperty, "welviTec.Images.settingsfilters.svg");
            newReleaseStack.Children.Add(newReleaseIcon);
            settingsGrid.Children.Add(newReleaseStack);

            var lastDivider = CreateDivider(11, new Thickness(16, 0));
            lastDivider.SetBinding(IsVisibleProperty, new Binding("NewUserInd", converter: booleanNegationConverter));
            settingsGrid.Children.Add(lastDivider);

            scrollView.Content = settingsGrid;
            settingsGridCont.Children.Add(scrollView);

            // Save button
            var saveStack = new StackLayout
            {
                VerticalOptions = LayoutOptions.StartAndExpand,
                Padding = new Thickness(16, 0, 16, 32)
            };
            Grid.SetRow(saveStack, 1);
            var saveButton = new Button
            {
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Button)),
                BackgroundColor = AccentColor,
                TextColor = Color.White
            };
            saveButton.SetBinding(Button.TextProperty, new Binding("SaveButtonText", converter: uppercaseConverter));
            saveButton.SetBinding(Button.CommandProperty, "UpdateUserConfigCommand");
            saveStack.Children.Add(saveButton);
            settingsGridCont.Children.Add(saveStack);

            rootGrid.Children.Add(settingsGridCont);

            // Confirmation for users who have just connected their account
            newUserGrid = new Grid { HorizontalOptions = LayoutOptions.FillAndExpand, RowSpacing = 0 };
            newUserGrid.SetBinding(IsVisibleProperty, "NewUserInd");
            newUserGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            newUserGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(36) });
            newUserGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(83) });

            newUserStackLayout = new StackLayout
            {
                Padding = new Thickness(0),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Orientation = StackOrientation.Vertical
            };
            Grid.SetRow(newUserStackLayout, 0);
            newUserStackLayout.SetBinding(IsVisibleProperty, "NewUserInd");
            var tickImage = new SvgImage
            {
                HorizontalOptions = LayoutOptions.Center,
                HeightRequest = 100,
                WidthRequest = 100
            };
            tickImage.SetValue(SvgImage.ResourceIdProperty, "welviTec.Images.tick.svg");
            newUserStackLayout.Children.Add(tickImage);
            newUserStackLayout.Children.Add(new Label
            {
                Text = Translate("SettingsAccountConnected"),
                FontSize = 24,
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.White,
                Margin = new Thickness(0, 16, 0, 0),
                HorizontalTextAlignment = TextAlignment.Center
            });
            newUserGrid.Children.Add(newUserStackLayout);

            var nextStepLabel = new Label
            {
                Text = Translate("SettingsAccountConnectedNextStep"),
                FontSize = 14,
                HeightRequest = 20,
                TextColor = AccentColor,
                Margin = new Thickness(0, 0, 0, 16),
                HorizontalTextAlignment = TextAlignment.Center
            };
            Grid.SetRow(nextStepLabel, 1);
            newUserGrid.Children.Add(nextStepLabel);

            continueButton = new Button
            {
                Text = Translate("ContinueButtonText"),
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Button)),
                BackgroundColor = AccentColor,
                TextColor = Color.White,
                HeightRequest = 51,
                Margin = new Thickness(16, 0, 16, 32)
            };
            continueButton.Clicked += OnContinueButtonClicked;
            Grid.SetRow(continueButton, 2);
            newUserGrid.Children.Add(continueButton);

            rootGrid.Children.Add(newUserGrid);

            var busyStack = new StackLayout { VerticalOptions = LayoutOptions.Center };
            settingsBusyIndicator = new ActivityIndicator();
            settingsBusyIndicator.HeightRequest = 50;
            settingsBusyIndicator.WidthRequest = 50;
            settingsBusyIndicator.SetBinding(IsVisibleProperty, "IsBusy");
            settingsBusyIndicator.SetBinding(ActivityIndicator.IsRunningProperty, "IsBusy");
            settingsBusyIndicator.Color = AccentColor;
            busyStack.Children.Add(settingsBusyIndicator);
            rootGrid.Children.Add(busyStack);

            Content = rootGrid;
        }

        /// <summary>
        /// Looks up display text for a resource key through TranslateExtension outside markup,
        /// passing no service provider.
        /// </summary>
        static string Translate(string key)
        {
            return (string)new TranslateExtension { Text = key }.ProvideValue(null);
        }

        static Label CreateHeadingLabel(string key)
        {
            return new Label
            {
                Text = Translate(key),
                FontSize = 15,
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.White,
                HorizontalTextAlignment = TextAlignment.Start,
                Margin = new Thickness(0, 2, 0, 2)
            };
        }

        static Label CreateDescriptionLabel(string key)
        {
            return new Label
            {
                Text = Translate(key),
                FontSize = 13,
                TextColor = AccentColor,
                HorizontalTextAlignment = TextAlignment.Start
            };
        }

        static Label CreateLinkLabel(string key)
        {
            return new Label
            {
                Text = Translate(key),
                FontSize = 15,
                FontAttributes = FontAttributes.None,
                TextColor = Color.White,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                HeightRequest = 59,
                Margin = new Thickness(0)
            };
        }

        /// <summary>
        /// Places a switch in the narrow right column; IsToggled binds two-way by default, so
        /// toggling writes straight back to the given view-model path.
        /// </summary>
        static Switch CreateSettingSwitch(string path, int row, Thickness margin)
        {
            var settingSwitch = new Switch
            {
                Margin = margin,
                VerticalOptions = LayoutOptions.StartAndExpand,
                OnColor = AccentColor
            };
            Grid.SetRow(settingSwitch, row);
            Grid.SetColumn(settingSwitch, 1);
            settingSwitch.SetBinding(Switch.IsToggledProperty, path);
            return settingSwitch;
        }

        /// <summary>
        /// One-unit-high line spanning both columns of the given grid row.
        /// </summary>
        static BoxView CreateDivider(int row, Thickness margin)
        {
            var divider = new BoxView
            {
                HeightRequest = 1,
                Margin = margin,
                BackgroundColor = DividerColor
            };
            Grid.SetRow(divider, row);
            Grid.SetColumnSpan(divider, 2);
            return divider;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (viewModel != null)
                viewModel.OnAppearing();
        }

         protected override void OnDisappearing()
        {
            base.OnDisappearing();

            if (viewModel != null)
                viewModel.OnDisappearing();
        }
    }
}
