/*
 * Exposes the Source of a VideoElement as the bindable FileSource. When the element is any other
 * type, FileSource is left unchanged.
 */
using Prism.Commands;
using Prism.Events;
using Prism.Navigation;
using Prism.Services;
using AppTurismo.Model.Elements;
using Xamarin.Forms;

namespace AppTurismo.ViewModels
{
    public class VideoElementPageViewModel : BaseElementPageViewModel
    {
        string _fileSource;

        public VideoElementPageViewModel(INavigationService navigationService, IPageDialogService dialogService, IEventAggregator eventAggregator) : base(navigationService, dialogService, eventAggregator)
        {
        }

        public string FileSource
        {
            get { return _fileSource; }
            set { SetProperty(ref _fileSource, value); }
        }

        protected override void SetElement(BaseElement element)
        {
            base.SetElement(element);
            VideoElement mElement = element as VideoElement;
            if (mElement != null)
            {
                // The assignment, and the PropertyChanged that SetProperty raises, run through
                // Device.BeginInvokeOnMainThread rather than on the calling thread.
                Device.BeginInvokeOnMainThread(() => FileSource = mElement.Source);
            }
        }
    }
}
