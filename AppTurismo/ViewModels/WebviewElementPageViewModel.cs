/*
 * Holds a bindable text source for a web-view element page. When an element arrives, the base
 * handling runs first, and only a WebviewElement's Source is then copied into the property.
 */
using Prism.Navigation;
using Prism.Services;
using Prism.Events;
using AppTurismo.Model.Elements;

namespace AppTurismo.ViewModels
{
    public class WebviewElementPageViewModel : ViewModels.BaseElementPageViewModel
    {
        string _source;

        public WebviewElementPageViewModel(
            INavigationService navigationService,
            IPageDialogService dialogService,
            IEventAggregator eventAggregator
        ) : base(navigationService,dialogService,eventAggregator)
        {
        }

        public string Source
        {
            get { return _source; }
            set { SetProperty(ref _source, value); }
        }


        protected override void SetElement(BaseElement element)
        {
            base.SetElement(element);
            if (element is WebviewElement wvElement)
            {
                // The assignment is posted to the main thread, so the property change is raised
                // where UI work runs.
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    Source = wvElement.Source;
                });
            }
        }

    }
}
