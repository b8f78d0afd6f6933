using System.Windows.Input;
using Xamarin.Forms;

namespace AppTurismo.Controls
{
    /// <summary>
    /// WebView of an external video player: links other than the page itself go to NavigateCommand
    /// </summary>
    public class YoutubeVideoWebView : WebView
    {
        public static readonly BindableProperty NavigateCommandProperty = BindableProperty.Create(nameof(NavigateCommand), typeof(ICommand), typeof(YoutubeVideoWebView), null, BindingMode.OneWay);

        public ICommand NavigateCommand
        {
            get { return (ICommand)GetValue(NavigateCommandProperty); }
            set { SetValue(NavigateCommandProperty, value); }
        }

        public YoutubeVideoWebView() : base()
        {
            Navigating += YoutubeVideoWebView_Navigating;
        }

        void YoutubeVideoWebView_Navigating(object sender, WebNavigatingEventArgs e)
        {
            if (e.Url.StartsWith("file:"))
                return;

            var s = Source as UrlWebViewSource;
            if (s != null && s.Url == e.Url)
                return;
            e.Cancel = true;
            if (NavigateCommand != null && NavigateCommand.CanExecute(e.Url))
                NavigateCommand.Execute(e.Url);
        }
    }
}
