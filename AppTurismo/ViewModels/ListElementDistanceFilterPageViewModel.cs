/*
 * Edits the distance filter of a ListElement and hands it back to the previous page. SetElement
 * takes the ListElementDistanceFilter from the element, and ApplyFilterCommand goes back with that
 * same object under "distance", which ListElementPageViewModel reads in OnNavigatingTo.
 */
using Prism.Commands;
using Prism.Services;
using Prism.Events;
using Prism.Navigation;
using AppTurismo.Model.Elements;

namespace AppTurismo.ViewModels
{
    public class ListElementDistanceFilterPageViewModel : BaseElementPageViewModel
    {

        private ListElementDistanceFilter _distFilter;

        public ListElementDistanceFilterPageViewModel(INavigationService navigationService, IPageDialogService dialogService, IEventAggregator eventAggregator) : 
            base(navigationService, dialogService, eventAggregator)
        {
            ApplyFilterCommand = new DelegateCommand(() => 
            {
                var parameters = new NavigationParameters();
                parameters.Add("distance", _distFilter);
                // GoBackAsync is not awaited, so the command returns before navigation ends.
                navigationService.GoBackAsync(parameters);
            });
        }

        public ListElementDistanceFilter DistanceFilter
        {
            get { return _distFilter; }
            set { SetProperty(ref _distFilter, value); }
        }

        public DelegateCommand ApplyFilterCommand { get; set; }

        /// <summary>
        /// Null or non-list elements leave DistanceFilter unchanged.
        /// </summary>
        protected override void SetElement(BaseElement element)
        {
            base.SetElement(element);
            if (element == null)
            {
                return;
            }
            var listElem = element as ListElement;
            if (listElem == null)
            {
                return;
            }
            DistanceFilter = listElem.DistanceFilter;
        }

        /// <summary>
        /// Empty override, so this page logs nothing to analytics.
        /// </summary>
        public override void LogToAnalytics()
        {
        }
    }

}
