/*
 * Presents a detail element's image gallery. SetElement wraps each gallery entry in an
 * ElementGalleryItemWrapper that carries a command. OpenImageViewer, reached from the page command
 * or from any wrapper, reads the item at Position and navigates to ImageViewerPage with its file
 * name. Position is the shared state that links the view's current slide to the viewer request.
 */
namespace AppTurismo.ViewModels
{
    using Prism.Commands;
    using Prism.Events;
    using Prism.Navigation;
    using Prism.Services;
    using AppTurismo.Managers;
    using AppTurismo.Model.Elements;
    using System.Collections.Generic;
    using System.Linq;

    public class DetailElementGalleryPageViewModel : BaseElementPageViewModel
    {
        /// <summary>
        /// Pairs a gallery item with a command so each templated cell can trigger an action; the
        /// command stays null when no action is given.
        /// </summary>
        public class ElementGalleryItemWrapper
        {
            public ElementGalleryItem Item { get; set; }
            public DelegateCommand OpenImageViewerCommand { get; set;   }

            public ElementGalleryItemWrapper(ElementGalleryItem sourceItem, System.Action openImageViewerAction)
            {
                Item = sourceItem;
                if (openImageViewerAction != null)
                    OpenImageViewerCommand = new DelegateCommand(openImageViewerAction);
            }
        }

        private IEnumerable<ElementGalleryItemWrapper> _galleryItems;
        private int _position;

        public IEnumerable<ElementGalleryItemWrapper> GalleryItems
        {
            get { return _galleryItems; }
            set { SetProperty(ref _galleryItems, value); }
        }

        public int Position
        {
            get { return _position; }
            set { SetProperty(ref _position, value);  }
        }

        public DelegateCommand OpenImageViewerCommand { get; set; }

        public DetailElementGalleryPageViewModel(INavigationService navigationService, IPageDialogService dialogService, IEventAggregator eventAggregator)
            : base(navigationService, dialogService, eventAggregator)
        {
            OpenImageViewerCommand = new DelegateCommand(OpenImageViewer);
        }

        private void OpenImageViewer()
        {
            try
            {
                var imgName = _galleryItems.ToArray()[_position].Item.Image;

                if (string.IsNullOrEmpty(imgName) || imgName.StartsWith("resource://"))
                {
                    return;
                }

                var p = new NavigationParameters();
                p.Add("filename", imgName);
                _navigationService.NavigateAsync("ImageViewerPage", p);
            }
            catch
            {
                return;
            }
        }

        protected override void SetElement(BaseElement element)
        {
            base.SetElement(element);
            if (element == null)
                return;

            var detail = element as DetailElement;
            if (detail == null)
                return;

            // GalleryItems is replaced only when the gallery has entries; otherwise the previous
            // list stays.
            if (detail.Gallery != null && detail.Gallery.Count > 0)
            {
                var list = new List<ElementGalleryItemWrapper>();
                foreach (var item in detail.Gallery)
                {
                    list.Add(new ElementGalleryItemWrapper(item, OpenImageViewer));
                }
                    
                GalleryItems = list;
            }
        }

        public override void LogToAnalytics()
        {
            if (MyBaseElement != null)
            {
                // For Title "Castle" and type "poi" this logs "Castle [poi-gallery]".
                AppManager.Instance.LogPageToAnalytics(MyBaseElement.Title + " [" + MyBaseElement.Id.Type + "-gallery]");
            }
        }
    }
}
