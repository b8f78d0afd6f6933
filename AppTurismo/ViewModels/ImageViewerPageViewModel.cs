/*
 * Holds the title and image file name shown by the image viewer page. The file name arrives as the
 * "filename" navigation parameter before the page appears; Title is not set here.
 */
using Prism.Navigation;
using Prism.Mvvm;

namespace AppTurismo.ViewModels
{
    public class ImageViewerPageViewModel : BindableBase, INavigatingAware
    {
        internal INavigationService _navigationService;

        public ImageViewerPageViewModel(INavigationService navigationService)
        {
            _navigationService = navigationService;
        }

        string _title;

        public string Title
        {
            get { return _title; }
            set { SetProperty(ref _title, value); }
        }

        string _filename;
        public string Filename
        {
            get { return _filename; }
            set { SetProperty(ref _filename, value); }
        }

        /// <summary>
        /// If "filename" is absent, Filename keeps its previous value; otherwise the parameter is
        /// converted with ToString.
        /// </summary>
        public void OnNavigatingTo(NavigationParameters parameters)
        {
            if (parameters.ContainsKey("filename"))
            {
                Filename = parameters["filename"].ToString();
            }
        }
    }
}
