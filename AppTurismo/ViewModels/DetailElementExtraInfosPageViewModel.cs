/*
 * Shows the extra-information entries of a detail element. When the base class sets the element,
 * its infos list is copied into InfoItems for binding, and page views are logged to analytics with
 * an "-infos" suffix.
 */
namespace AppTurismo.ViewModels
{
    using Prism.Events;
    using Prism.Navigation;
    using Prism.Services;
    using AppTurismo.Managers;
    using AppTurismo.Model.Elements;
    using System.Collections.Generic;

    public class DetailElementExtraInfosPageViewModel : BaseElementPageViewModel
    {
        private IEnumerable<ElementInfoItem> _infoItems;

        public IEnumerable<ElementInfoItem> InfoItems
        {
            get { return _infoItems; }
            set { SetProperty(ref _infoItems, value); }
        }

        public DetailElementExtraInfosPageViewModel(INavigationService navigationService, IPageDialogService dialogService, IEventAggregator eventAggregator)
            : base(navigationService, dialogService, eventAggregator)
        {
        }

        protected override void SetElement(BaseElement element)
        {
            base.SetElement(element);
            if (element == null)
                return;

            var detail = element as DetailElement;
            if (detail == null)
                return;

            // InfoItems is assigned only when the list has entries, so an element with a null or
            // empty list leaves the previous value in place.
            if (detail.Infos != null && detail.Infos.Count > 0)
            {
                InfoItems = detail.Infos;
            }
        }

        public override void LogToAnalytics()
        {
            if (MyBaseElement != null)
            {
                // For Title "Castle" and type "poi" this logs "Castle [poi-infos]".
                AppManager.Instance.LogPageToAnalytics(MyBaseElement.Title + " [" + MyBaseElement.Id.Type + "-infos]");
            }
        }
    }
}
