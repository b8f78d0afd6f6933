/*
 * Drives the startup loading page, which waits for two things: the app configuration loading
 * through AppManager, and the video finishing, reported through VideoCompleted. Whichever of the
 * two finishes second starts navigation to the root page. A failed load shows an alert and sets
 * IsError, and RetryCommand runs the load again.
 */
using System.Threading.Tasks;
using AppTurismo.Managers;
using AppTurismo.Resources;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;

namespace AppTurismo.ViewModels
{
    public class LoadingPageViewModel : BindableBase, INavigationAware, INavigatedAware, INavigatingAware
    {
        private INavigationService _navigationService;
        private IPageDialogService _dialogService;
        /// <summary>
        /// _dataLoaded records that the configuration finished before the video, so the
        /// VideoCompleted setter can navigate later.
        /// </summary>
        private bool _isLoading, _isError, _videoCompleted, _dataLoaded;

        public DelegateCommand RetryCommand { get; set; }
        public bool IsLoading
        {
            get { return _isLoading; }
            set { SetProperty(ref _isLoading, value); }
        }
        public bool IsError
        {
            get { return _isError; }
            set { SetProperty(ref _isError, value); }
        }
        /// <summary>
        /// The setter raises no change notification. When data has already loaded, it starts
        /// navigation to the root page without awaiting it.
        /// </summary>
        public bool VideoCompleted
        {
            get { return _videoCompleted; }
            set
            {
                _videoCompleted = value;
                if (DataLoaded)
                    AppManager.Instance.NavigateToRootPage(_navigationService);
            }
        }
        /// <summary>
        /// Plain flag with no notification, set only after a successful load that happened before
        /// the video completed.
        /// </summary>
        public bool DataLoaded
        {
            get { return _dataLoaded; }
            set { _dataLoaded = value; }
        }

        public LoadingPageViewModel(INavigationService navigationService, IPageDialogService dialogService)
        {
            _navigationService = navigationService;
            _dialogService = dialogService;
            // Retry runs the same load path as the first navigation, resetting the error and
            // loading flags.
            RetryCommand = new DelegateCommand(async () => { await LoadAppConfiguration(); });
        }

        public void OnNavigatedFrom(NavigationParameters parameters) { }

        /// <summary>
        /// async void: the load runs every time the page is navigated to, and exceptions from it
        /// are not returned to the caller.
        /// </summary>
        public async void OnNavigatedTo(NavigationParameters parameters)
        {
            await LoadAppConfiguration();
        }

        /// <summary>
        /// IsError is cleared and IsLoading set before the call and IsLoading cleared after it, so
        /// the spinner covers both the success branch and the alert.
        /// </summary>
        private async Task LoadAppConfiguration()
        {
            IsError = false;
            IsLoading = true;
            if (await AppManager.Instance.LoadAppConfiguration())
            {
                if (VideoCompleted)
                    await AppManager.Instance.NavigateToRootPage(_navigationService);
                else
                {
                    // App configuration loaded, we wait to video completes to navigate
                    DataLoaded = true;
                }
            }
            else
            {
                // The alert is awaited, so IsError, and with it the retry option, turns on only
                // after the user dismisses the alert.
                await _dialogService.DisplayAlertAsync(Localization.ErrorPopupTitle, Localization.ErrorWrongData, Localization.PopupOkButton);
                IsError = true;
            }
            IsLoading = false;
        }

        public void OnNavigatingTo(NavigationParameters parameters)
        {

        }
    }
}
