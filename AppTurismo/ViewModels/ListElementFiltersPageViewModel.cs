/*
 * Shows the category filters of a ListElement and tells the previous page that they were applied.
 * The return parameter "filter" carries only true and no filter data, so ListElementPageViewModel
 * re-filters with whatever the element's own Filters contain; changes must be made on those same
 * objects, which FilterItems exposes by reference.
 */
using Prism.Commands;
using Prism.Services;
using Prism.Events;
using Prism.Navigation;
using AppTurismo.Model.Elements;
using System.Collections.Generic;

namespace AppTurismo.ViewModels
{
    public class ListElementFiltersPageViewModel : BaseElementPageViewModel
    {
        IEnumerable<ListElementFilter> _filterItems;

        public ListElementFiltersPageViewModel(INavigationService navigationService, IPageDialogService dialogService, IEventAggregator eventAggregator) : 
            base(navigationService, dialogService, eventAggregator)
        {
            ApplyFilterCommand = new DelegateCommand(() => 
            {
                var parameters = new NavigationParameters();
                parameters.Add("filter", true);
                navigationService.GoBackAsync(parameters);
            });
        }

        public IEnumerable<ListElementFilter> FilterItems
        {
            get { return _filterItems; }
            set { SetProperty(ref _filterItems, value); }
        }

        public DelegateCommand ApplyFilterCommand { get; set; }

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
            // A null or empty filter list leaves FilterItems unchanged, so it stays null on a
            // fresh page.
            if ((listElem.Filters != null) && (listElem.Filters.Count > 0))
            {
                FilterItems = listElem.Filters;
            }
        }

        /// <summary>
        /// Empty override, so this page logs nothing to analytics.
        /// </summary>
        public override void LogToAnalytics()
        {
        }
    }

}
