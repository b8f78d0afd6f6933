/*
 * Turns QR scan results into navigation. Each result's text is parsed as a "ubi" URI that names an
 * element. A matching scan stops analysis and navigates to that element, and analysis and scanning
 * resume if NavigateToPage returns false. Arriving at the page, or setting a non-null element,
 * switches IsScanning and IsAnalyzing back on.
 */
using System;
using Prism.Commands;
using Prism.Events;
using Prism.Navigation;
using Prism.Services;
using Xamarin.Forms;
using AppTurismo.Managers;
using AppTurismo.Model;
using AppTurismo.Model.Elements;
using AppTurismo.Utility;
using ZXing;

namespace AppTurismo.ViewModels
{
    public class QrCodeScannerElementPageViewModel : BaseElementPageViewModel, INavigationAware
    {
        bool isAnalyzing = true;
        bool isScanning = true;

        /// <summary>
        /// Passed as appId to ParseCustomUri, so with this non-blank value only URIs whose first
        /// segment equals it are accepted.
        /// </summary>
        public string AppCode { get; set; } = "test";

        public QrCodeScannerElementPageViewModel(INavigationService navigationService, IPageDialogService dialogService, IEventAggregator eventAggregator) : base(navigationService, dialogService, eventAggregator)
        {
            QRScanResultCommand = new DelegateCommand<Result>(QRScanCompleted);
        }

        void QRScanCompleted(Result result)
        {
            ElementId scannedElementId = ParseCustomUri(result.Text, AppCode);
            // Results that do not parse are ignored and leave scanning running.
            if (scannedElementId != null)
            {
                // Cleared before the navigation is dispatched, so it is already false while the
                // navigation is pending.
                IsAnalyzing = false;
                Device.BeginInvokeOnMainThread(async () =>
                {
                    // The bool result of NavigateToPage decides recovery: on false, both flags are
                    // restored so the user can scan again.
                    if (!await AppManager.Instance.NavigateToPage(_navigationService, scannedElementId, "", false, true))
                    {
                        IsScanning = true;
                        IsAnalyzing = true;
                    }
                });
            }
        }

        public override void OnNavigatedTo(NavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            // Clears any previous result so a returning visit starts fresh.
            Result = null;
            IsAnalyzing = true;
            IsScanning = true;
        }

        protected override void SetElement(BaseElement element)
        {
            base.SetElement(element);
            if (element != null)
            {
                IsScanning = true;
                IsAnalyzing = true;
            }
        }

        public bool IsAnalyzing
        {
            get { return isAnalyzing; }
            set
            {
                // Raises PropertyChanged only on an actual change, the same effect SetProperty
                // gives the other properties.
                if (!Equals(isAnalyzing, value))
                {
                    isAnalyzing = value;
                    RaisePropertyChanged();
                }
            }
        }

        public bool IsScanning
        {
            get { return isScanning; }
            set
            {
                if (!Equals(isScanning, value))
                {
                    isScanning = value;
                    RaisePropertyChanged();
                }
            }
        }

        public Result Result { get; set; }

        public DelegateCommand<Result> QRScanResultCommand { get; set; }

        /// <summary>
        /// Needs the "ubi" scheme and at least three segments. Segment 0, trimmed of slashes, must
        /// equal appId unless appId is blank, and segments 1 and 2 become the ElementId parts. A
        /// null or malformed string makes the Uri constructor throw, which is caught and gives
        /// null.
        /// </summary>
        public ElementId ParseCustomUri(string uri, string appId = "")
        {
            try
            {
                Uri uriObj = new Uri(uri);
                if (uriObj.Scheme == "ubi" && uriObj.Segments.Length >= 3)
                {
                    if (string.IsNullOrWhiteSpace(appId) || uriObj.Segments[0].Trim('/') == appId)
                        return new ElementId(uriObj.Segments[1].Trim('/'), uriObj.Segments[2].Trim('/'));
                }
            }
            catch { }

            return null;
        }
    }
}
