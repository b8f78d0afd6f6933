/*
 * Backs the burger menu page: it copies the menu entries, header image, subtitle and optional
 * colours from AppManager's current configuration. Selecting an entry navigates to that element
 * through AppManager. The configuration must already be loaded when this view model is
 * constructed.
 */
using System;
using System.Collections.Generic;
using AppTurismo.Managers;
using AppTurismo.Model;
using AppTurismo.Model.Elements;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using Xamarin.Forms;

namespace AppTurismo.ViewModels
{
    /// <summary>
    /// Fields and properties mirror the menu section of the configuration and notify bindings
    /// through SetProperty.
    /// </summary>
    public class MainPageViewModel : BindableBase
    {
        INavigationService _navigationService;
        private IEnumerable<BaseElement> _items;
        private string _headerImage;
        private string _subtitle;
        private Color _textColor;
        private string _backgroundImage;

        public DelegateCommand<ElementId> MenuItemSelectedCommand { get; set; }
        public IEnumerable<BaseElement> MenuItems
        {
            get { return _items; }
            set { SetProperty(ref _items, value); }
        }
        public string HeaderImage
        {
            get { return _headerImage; }
            set { SetProperty(ref _headerImage, value); }
        }
        public string Subtitle
        {
            get { return _subtitle; }
            set { SetProperty(ref _subtitle, value); }
        }
        public Color TextColor
        {
            get { return _textColor; }
            set { SetProperty(ref _textColor, value); }
        }
        public string BackgroundImage
        {
            get { return _backgroundImage; }
            set { SetProperty(ref _backgroundImage, value); }
        }

        public MainPageViewModel(INavigationService navigationService)
        {
            _navigationService = navigationService;
            MenuItemSelectedCommand = new DelegateCommand<ElementId>(MenuItemSelected);
            // The menu data is read in a main-thread callback, so the bound properties fill in
            // after the constructor returns.
            GenerateBurgerMenu();
        }

        /// <summary>
        /// async void command handler: the ElementId, the route prefix
        /// "MainPage/AppTurismoNavigationPage/" and three flags go to AppManager.NavigateToPage,
        /// which decides how to build the navigation.
        /// </summary>
        private async void MenuItemSelected(ElementId menuItem)
        {
            await AppManager.Instance.NavigateToPage(_navigationService, menuItem, "MainPage/AppTurismoNavigationPage/", false, true, true);
        }

        /// <summary>
        /// Reads CurrentConfiguration.Menu when the callback runs; a missing configuration or menu
        /// there throws on the main thread.
        /// </summary>
        private void GenerateBurgerMenu()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                MenuItems = AppManager.Instance.CurrentConfiguration.Menu.Elements;
                HeaderImage = AppManager.Instance.CurrentConfiguration.Menu.HeaderImage;
                Subtitle = AppManager.Instance.CurrentConfiguration.Menu.Subtitle;

                // Aspect is optional; without it, BackgroundImage and TextColor keep their initial
                // values.
                if (AppManager.Instance.CurrentConfiguration.Menu.Aspect != null)
                {
                    BackgroundImage = AppManager.Instance.CurrentConfiguration.Menu.Aspect.BackgroundImage;
                    TextColor = AppManager.Instance.CurrentConfiguration.Menu.Aspect.PrimaryColor;
                }
            });
        }
    }
}
