/*
 * Drives a list page for a ListElement: header fields, a filtered list of child elements, a
 * no-results flag, and commands for opening an item, opening filter pages and searching text. The
 * visible list is always rebuilt from the element's full ChildElements, when the element is set,
 * when the search text changes, and when a filter page returns with "filter" or "distance". A
 * rebuild combines category filters, text search and the distance filter. The distance filter is
 * kept in _distFilter and copied onto the element, so it takes precedence when the element is set
 * again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Prism.Commands;
using Prism.Events;
using Prism.Navigation;
using Prism.Services;
using AppTurismo.Model;
using AppTurismo.Model.Elements;
using AppTurismo.Managers;
using Xamarin.Forms;

namespace AppTurismo.ViewModels
{
    public class ListElementPageViewModel : BaseElementPageViewModel, INavigatingAware
    {
        #region Constructor

        public ListElementPageViewModel(INavigationService navigationService, IPageDialogService dialogService, IEventAggregator eventAggregator) : 
            base(navigationService, dialogService, eventAggregator)
        {
            ItemSelectedCommand = new DelegateCommand<ElementId>((ElementId id) =>
            {
                SelectElementAction(id);
            });

            // Opens the distance page when an active distance filter exists, otherwise the
            // category filters page; it can run when category filters exist or a distance filter
            // is set.
            ShowFiltersCommand = new DelegateCommand(() =>
            {
                if ((_distFilter != null) && (_distFilter.IsSet))
                {
                    var distFilterParams = new NavigationParameters();
                    distFilterParams.Add("element", MyBaseElement);
                    navigationService.NavigateAsync("ListElementDistanceFilterPage",distFilterParams);
                }
                else
                {
                    var filterParams = new NavigationParameters();
                    filterParams.Add("element", MyBaseElement);
                    navigationService.NavigateAsync("ListElementFiltersPage", filterParams);
                }
            }, () =>
            {
                return ((ListFilters != null) || ((_distFilter != null) && (_distFilter.IsSet)));
            });

            SearchCommand = new DelegateCommand<string>((string newText) => 
            {
                // Runs on the main thread because ChildElements is bound to the UI; the search
                // text is stored before filtering so FilterList sees it.
                Device.BeginInvokeOnMainThread(() =>
                {
                    SearchTextFilter = newText;
                    FilterList();

                });
            });
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Last search text, null until the first search; filtering passes it to IsInTextSearch as
        /// is.
        /// </summary>
        private string SearchTextFilter { get; set; }

        #endregion

        #region Commands

        public DelegateCommand<ElementId> ItemSelectedCommand { get; set; }
        public DelegateCommand ShowFiltersCommand { get; set; }
        public DelegateCommand<string> SearchCommand { get; set; }
        #endregion

        #region Binding

        private string _headerImage;
        public string HeaderImage
        {
            get { return _headerImage; }
            set { SetProperty(ref _headerImage, value); }
        }

        private string _headerTitle;
        public string HeaderTitle
        {
            get { return _headerTitle; }
            set { SetProperty(ref _headerTitle, value); }
        }

        private string _headerSubtitle;
        public string HeaderSubtitle
        {
            get { return _headerSubtitle; }
            set { SetProperty(ref _headerSubtitle, value); }
        }

        private bool _hasHeader;
        public bool HasHeader
        {
            get {
                return _hasHeader;
            }
            set {
                SetProperty(ref _hasHeader, value);
            }
        }

        private bool _noResults;
        public bool NoResults
        {
            get { return _noResults; }
            set { SetProperty(ref _noResults, value); }
        }

        private IEnumerable<BaseElement> _childElements;
        public IEnumerable<BaseElement> ChildElements
        {
            get
            {
                return _childElements;
            }
            // NoResults is updated only for non-null values; Count() enumerates the deferred Where
            // query, so the filter runs here and again when the list is displayed.
            set {
                SetProperty(ref _childElements, value);
                if (value != null)
                {
                    NoResults = value.Count() == 0;
                }
            }
        }

        private IEnumerable<ListElementFilter> _listFilters;
        public IEnumerable<ListElementFilter> ListFilters
        {
            get { return _listFilters; }
            set { SetProperty(ref _listFilters, value); }
        }

        protected override void SetElement(BaseElement element)
        {
            base.SetElement(element);
            var listElem = element as ListElement;
            if (listElem != null)
            {
                // The first list applies category filters only; the search text is not applied
                // here, and the distance filter is applied by FilterListByRange below.
                ChildElements = listElem.ChildElements.Where(li => li.IsInFilters(listElem.Filters));
                ListFilters = listElem.Filters;
                // The command's can-execute depends on ListFilters, so it must be re-evaluated
                // after they change.
                ShowFiltersCommand.RaiseCanExecuteChanged();
                AddToolbarItems();
                HasHeader = !string.IsNullOrEmpty(listElem.HeaderImage);
                HeaderImage = listElem.HeaderImage;
                HeaderTitle = listElem.HeaderTitle;
                HeaderSubtitle = listElem.HeaderSubtitle;
                // A distance filter that arrived by navigation before the element replaces the
                // element's own filter.
                if (_distFilter != null)
                {
                    listElem.DistanceFilter = _distFilter;
                }
                FilterListByRange(listElem.DistanceFilter);

            }
        }

        /// <summary>
        /// Adds the filter button only when the element has at least one category filter, even
        /// though the command can also open the distance page.
        /// </summary>
        private void AddToolbarItems()
        {
            if ((ListFilters != null) && (ListFilters.Count() > 0))
            {
                var toolbarItems = Page.ToolbarItems;
                toolbarItems.Add(new ToolbarItem() { Command = ShowFiltersCommand, Icon = "toolbar_item_filter.png", Text = "Multimedia"});

            }
        }
        #endregion

        private async void SelectElementAction(ElementId id)
        {
            await AppManager.Instance.NavigateToPage(_navigationService, id);
        }

        private ListElementDistanceFilter _distFilter;

        /// <summary>
        /// The "distance" parameter is read first so that the FilterList and FilterListByRange
        /// calls after it use the new filter; returning with only "filter" re-filters by category,
        /// text and any stored distance filter, then applies the range again.
        /// </summary>
        public override void OnNavigatingTo(NavigationParameters parameters)
        {
            base.OnNavigatingTo(parameters);
            if (parameters.ContainsKey("distance"))
            {
                _distFilter = parameters["distance"] as ListElementDistanceFilter;
                if (MyBaseElement != null)
                {
                    ((ListElement)MyBaseElement).DistanceFilter = _distFilter;
                }
                ShowFiltersCommand.RaiseCanExecuteChanged();
            }
            if (parameters.ContainsKey("filter"))
            {
                FilterList();
            }
            FilterListByRange(_distFilter);
        }

        /// <summary>
        /// A null or unset filter is a no-op and the list keeps its current contents.
        /// </summary>
        private void FilterListByRange(ListElementDistanceFilter distanceFilter)
        {
            if ((distanceFilter != null) && (distanceFilter.IsSet))
            {
                FilterListByRange(distanceFilter.Latitude, distanceFilter.Longitude, distanceFilter.Range);
            }
        }

        /// <summary>
        /// A range of zero or less returns without changing the list; otherwise an item must pass
        /// the category filters, lie within range of the given point and match the search text.
        /// </summary>
        private void FilterListByRange(double latitude, double longitude, double range)
        {
            if (range <= 0) 
            {
                return;
            }
            if (MyBaseElement != null)
            {
                ChildElements = ((ListElement)MyBaseElement).ChildElements.Where(li => li.IsInFilters(((ListElement)MyBaseElement).Filters) && li.IsInRange(latitude, longitude, range) && li.IsInTextSearch(SearchTextFilter));
            }
        }

        /// <summary>
        /// A null DistanceFilter lets every item through because of "?? true"; the other two
        /// conditions still apply.
        /// </summary>
        private void FilterList()
        {
            if (MyBaseElement != null)
            {
                ChildElements = ((ListElement)MyBaseElement).ChildElements.Where(li => li.IsInFilters(((ListElement)MyBaseElement).Filters) && li.IsInTextSearch(SearchTextFilter) && (((ListElement)MyBaseElement).DistanceFilter?.Matches(li) ?? true));
            }
        }

        /// <summary>
        /// Logs the header title followed by the element title and type in brackets when a header
        /// title exists, otherwise just the title and type; nothing is logged before an element is
        /// set.
        /// </summary>
        public override void LogToAnalytics()
        {
            if (MyBaseElement != null)
            {
                var listE = MyBaseElement as ListElement;
                if ((listE != null) && (!string.IsNullOrWhiteSpace(listE.HeaderTitle)))
                {
                    AppManager.Instance.LogPageToAnalytics(listE.HeaderTitle + " [" + MyBaseElement.Title + "] [" + MyBaseElement.Id.Type + "]");
                }
                else
                {
                    AppManager.Instance.LogPageToAnalytics(MyBaseElement.Title + " [" + MyBaseElement.Id.Type + "]");
                }
            }
        }
    }
}
