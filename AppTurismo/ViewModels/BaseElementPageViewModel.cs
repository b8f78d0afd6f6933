/*
 * Base view model for element pages. During navigation it takes the element either passed directly
 * or loaded by id, then copies its title, subtitle and icon. It then logs the page to analytics
 * and marks it as the current page. It also shows a beacon toolbar button while a beacon zone
 * element is present, reacting to zone events. Toolbar handling needs Page, which the view sets.
 * Subclasses override SetElement and call the base first.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using AppTurismo.Events;
using AppTurismo.Managers;
using AppTurismo.Model;
using AppTurismo.Model.Elements;
using AppTurismo.Resources;
using AppTurismo.Views;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;
using Xamarin.Forms;

namespace AppTurismo.ViewModels
{
    public class BaseElementPageViewModel : BindableBase, INavigatingAware, INavigationAware, INavigatedAware
    {
        internal INavigationService _navigationService;
        internal IPageDialogService _dialogService;
        internal IEventAggregator _eventAggregator;

        public DelegateCommand OpenBeaconPageCommand
        {
            set;
            get;
        }

        private ToolbarItem beaconToolbarItem;

        public ContentPage Page { get; set; }

        /// <summary>
        /// Logged as the title followed by the type in brackets, e.g. "Museum [X]"; nothing is
        /// logged before an element is set.
        /// </summary>
        public virtual void LogToAnalytics()
        {
            if(MyBaseElement != null)
                AppManager.Instance.LogPageToAnalytics(MyBaseElement.Title + " [" + MyBaseElement.Id.Type + "]");
        }

        private bool _isLoading;
        public bool IsLoading
        {
            get { return _isLoading; }
            set { SetProperty(ref _isLoading, value); }
        }

        private string  _title;
        public string Title
        {
            get { return _title; }
            set { SetProperty(ref _title, value); }
        }

        private string _subtitle;
        public string Subtitle
        {
            get { return _subtitle; }
            set { SetProperty(ref _subtitle, value); }
        }

        private string _icon;
        public string Icon
        {
            get { return _icon; }
            set { SetProperty(ref _icon, value); }
        }

        public BaseElementPageViewModel(INavigationService navigationService, IPageDialogService dialogService, IEventAggregator eventAggregator)
        {
            _navigationService = navigationService;
            _dialogService = dialogService;
            _eventAggregator = eventAggregator;

            // In AppName mode the title comes from the configuration here; in PageTitle mode
            // SetElement sets it from the element instead.
            if(StaticAppConfiguration.NavigationBarType == StaticAppConfiguration.NavigationBarDisplayType.AppName)
            {
                Title = AppManager.Instance.CurrentConfiguration.title;
            }

            OpenBeaconPageCommand = new DelegateCommand(BeaconButtonTapped);
            beaconToolbarItem = new ToolbarItem
            {
                Command = OpenBeaconPageCommand,
                Icon = "beacon.png",
                Text = "Beacon"
            };
            // Applies the current beacon state once, then follows later zone events; each update
            // runs on the main thread and is skipped if Page is still null when it runs.
            BeaconZoneChanged(AppManager.Instance.CurrentLocationElement);
            _eventAggregator.GetEvent<Events.BeaconZoneEnteredEvent>().Subscribe(BeaconZoneChanged);
        }

        /// <summary>
        /// A non-null element means a zone is active and the button is shown; null removes it, and
        /// the Contains checks keep it from being added twice.
        /// </summary>
        private void BeaconZoneChanged(ElementId element)
        {
            Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
            {
                if (Page == null)
                    return;
                if (element != null)
                {
                    if (!Page.ToolbarItems.Contains(beaconToolbarItem))
                    {
                        Page.ToolbarItems.Add(beaconToolbarItem);
                    }
                }
                else
                {
                    if (Page.ToolbarItems.Contains(beaconToolbarItem))
                    {
                        Page.ToolbarItems.Remove(beaconToolbarItem);
                    }
                }
            });
        }

        private async void BeaconButtonTapped()
        {
            await AppManager.Instance.NavigateToBeaconsPage();
        }

        private BaseElement _myBaseElement;
        public BaseElement MyBaseElement
        {
            get { return _myBaseElement; }
            set { SetProperty(ref _myBaseElement, value); }
        }

        protected virtual void SetElement(BaseElement element)
        {
            if(element != null)
            {
                MyBaseElement = element;

                if (StaticAppConfiguration.NavigationBarType == StaticAppConfiguration.NavigationBarDisplayType.PageTitle)
                    Title = element.Title;
                Subtitle = element.Subtitle;
                Icon = element.Icon;
            }
            else
            {
                // A null element is treated as a failed load: the user is alerted, then the page
                // is popped.
                Device.BeginInvokeOnMainThread(async() =>
                {
                    await _dialogService.DisplayAlertAsync(Localization.ErrorPopupTitle, Localization.ErrorNoInternet, Localization.PopupOkButton);
                    await _navigationService.GoBackAsync();
                });
            }
        }

        /// <summary>
        /// Fetches the element asynchronously and applies it on the main thread; IsLoading is
        /// cleared right after queuing that work, so it can turn false before SetElement has run.
        /// </summary>
        private async Task LoadElement(ElementId id)
        {
            if (id != null)
            {
                IsLoading = true;
                var element = await AppManager.Instance.GetElement(id);
                Device.BeginInvokeOnMainThread(() =>
                {
                    SetElement(element);
                    LogToAnalytics();
                    // OnNavigatedTo may have run before the element was loaded
                    if (MyBaseElement != null)
                    {
                        AppManager.Instance.SetAsCurrentPage(MyBaseElement);
                    }
                });
                IsLoading = false;
            }
        }

        /// <summary>
        /// "element" takes precedence over "id". Being async void, Prism does not wait for the
        /// load, so OnNavigatedTo can run before the element exists.
        /// </summary>
        public virtual async void OnNavigatingTo(NavigationParameters parameters)
        {
            if (parameters.ContainsKey("element"))
            {
                SetElement(parameters["element"] as BaseElement);
            }
            else if (parameters.ContainsKey("id"))
            {
                await LoadElement(parameters["id"] as ElementId);
            }

            // "root" marks the first page: location services are started before the notification
            // page is opened.
            if(parameters.ContainsKey("root"))
            {
                AppManager.Instance.StartLocationServices();
                await AppManager.Instance.NavigateToNotificationPage(_navigationService, _eventAggregator);
            }
        }

        public virtual void OnNavigatedFrom(NavigationParameters parameters)
        {
        }

        /// <summary>
        /// Runs after navigation; current page is only set here if the element was already
        /// available, otherwise LoadElement does it later.
        /// </summary>
        public virtual void OnNavigatedTo(NavigationParameters parameters)
        {
            LogToAnalytics();

            if(MyBaseElement != null)
            {
                AppManager.Instance.SetAsCurrentPage(MyBaseElement);
            }
        }
    }
}
