/*
 * Starts a Prism application, registers every navigable page, and broadcasts resume and sleep
 * events through MessagingCenter. On startup it loads XAML, sets the resource culture from the
 * device on iOS and Android, and initializes AppManager with a server adapter and the two-letter
 * language code, then opens LoadingPage. Prism calls RegisterTypes before OnInitialized, so the
 * page names are resolvable by the time navigation starts. A tapped notification stores its zone
 * id in AppManager and navigates straight away only when the root page is ready.
 */
namespace AppTurismo
{
    using AppTurismo.Interfaces;
    using AppTurismo.Managers;
    using AppTurismo.Resources;
    using AppTurismo.ServerAdapters;
    using AppTurismo.ViewModels;
    using AppTurismo.Views;
    using Prism;
    using Prism.DryIoc;
    using Prism.Ioc;
    using System;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    public partial class App : PrismApplication
    {
        /// <summary>
        /// Chains to the other constructor with a null initializer, so no platform-specific
        /// registrations are supplied.
        /// </summary>
        public App() : this(null)
        {
        }

        public App(IPlatformInitializer initializer) : base(initializer)
        {
        }

        protected override void OnResume()
        {
            // MessagingCenter matches on sender type and message text, so subscribers must
            // subscribe with PrismApplication as the sender type and "onResume" to receive this.
            MessagingCenter.Instance.Send(this as PrismApplication, "onResume");

            base.OnResume();
        }

        protected override void OnSleep()
        {
            // Same contract as the resume message: subscribers need PrismApplication as the sender
            // type and the "onSleep" string.
            MessagingCenter.Instance.Send(this as PrismApplication, "onSleep");

            base.OnSleep();
        }

        protected override async void OnInitialized()
        {
            InitializeComponent();

            // Culture is resolved before AppManager.Init so the manager receives the device
            // language, for example "it" for an Italian culture, or an empty string on other
            // platforms.
            var lang = this.SetLocalization();

            AppManager.Init(new CytaNiaServerAdapter(), lang);
            // The "LoadingPage" name resolves only because that page is registered in
            // RegisterTypes under its class name.
            await NavigationService.NavigateAsync("LoadingPage");
        }

        /// <summary>
        /// Raised when we receive a remote notification and the user tap on it
        /// </summary>
        /// <param name="zoneId">The zone identifier.</param>
        public static async void StartedFromNotification(string zoneId)
        {
            // remind the zone Id in AppManager for the navigation phase
            AppManager.Instance.ZoneFromNotification = zoneId;

            // When the root is not ready, nothing navigates here and the stored zone id is left
            // for AppManager to use later.
            if (AppManager.Instance.IsRootReady)
            {
                await AppManager.Instance.NavigateToNotificationPage();
            }
        }

        protected override void RegisterTypes(IContainerRegistry containerRegistry)
        {
            // Each page name passed to NavigateAsync must be registered here, because the
            // registered name defaults to the class name.
            containerRegistry.RegisterForNavigation<NavigationPage>();
            containerRegistry.RegisterForNavigation<BaseElementPage>();
            containerRegistry.RegisterForNavigation<ListElementPage>();

            containerRegistry.RegisterForNavigation<LoadingPage>();
            containerRegistry.RegisterForNavigation<MainPage>();
            containerRegistry.RegisterForNavigation<DetailElementPage>();
            containerRegistry.RegisterForNavigation<HomeElementPage>();
            containerRegistry.RegisterForNavigation<DetailElementExtraInfosPage>();
            containerRegistry.RegisterForNavigation<DetailElementGalleryPage>();
            containerRegistry.RegisterForNavigation<AboutElementPage>();
            containerRegistry.RegisterForNavigation<ListElementFiltersPage>();
            containerRegistry.RegisterForNavigation<ListElementDistanceFilterPage>();
            containerRegistry.RegisterForNavigation<MapElementPage>();
            containerRegistry.RegisterForNavigation<QrCodeScannerElementPage>();
            containerRegistry.RegisterForNavigation<VideoElementPage>();
            containerRegistry.RegisterForNavigation<ImageViewerPage>();
            containerRegistry.RegisterForNavigation<AppTurismoNavigationPage>();
            containerRegistry.RegisterForNavigation<MenuElementPage>();
            containerRegistry.RegisterForNavigation<DetailWithGalleryElementPage>();
            containerRegistry.RegisterForNavigation<LiveMapElementPage>();
            containerRegistry.RegisterForNavigation<ExternalVideoElementPage>();
            containerRegistry.RegisterForNavigation<WebviewElementPage>();
            // This page is registered with an explicit view model type instead of the view model
            // that would be matched by naming convention.
            containerRegistry.RegisterForNavigationWithViewModel<SensorialProfileElementPage, SensorialProfileElementPageViewModel>();
        }

        /// <summary>
        /// Sets the localization.
        /// </summary>
        private string SetLocalization()
        {
            // On any other platform the resource culture is left unchanged and an empty language
            // code is returned.
            if ((Device.RuntimePlatform == "iOS") || (Device.RuntimePlatform == "Android"))
            {
                var ci = DependencyService.Get<ILocalize>().GetCurrentCultureInfo();
                Localization.Culture = ci;

                DependencyService.Get<ILocalize>().SetLocale(ci);

                // If the platform returned no culture, the null-conditional yields an empty
                // language code instead of throwing.
                return ci?.TwoLetterISOLanguageName ?? string.Empty;
            }

            return string.Empty;
        }
    }
}
