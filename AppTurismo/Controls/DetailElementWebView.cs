/*
 * A WebView that lets file: URLs and its current UrlWebViewSource load, and cancels every other
 * navigation, handing the target URL to NavigateCommand instead.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace AppTurismo.Controls
{
    public class DetailElementWebView: WebView
    {
        #region PROPIEDADES
        public static readonly BindableProperty NavigateCommandProperty = BindableProperty.Create("NavigateCommand", typeof(ICommand), typeof(DetailElementWebView), null, BindingMode.OneWay);
        public ICommand NavigateCommand
        {
            get { return (ICommand)this.GetValue(NavigateCommandProperty); }
            set { this.SetValue(NavigateCommandProperty, value); }
        }
        #endregion

        public DetailElementWebView() : base()
        {
            Navigating += DetailElementWebView_Navigating;
        }

        /// <summary>
        /// Comparing with Source lets the first load of the bound URL go ahead; the command runs
        /// only when CanExecute accepts the URL.
        /// </summary>
        void DetailElementWebView_Navigating(object sender, WebNavigatingEventArgs e)
        {
            if (e.Url.StartsWith("file:"))
                return;

            var s = Source as UrlWebViewSource;
            if (s != null && s.Url == e.Url)
                return;
            e.Cancel = true;
            if (NavigateCommand != null && NavigateCommand.CanExecute(e.Url))
                NavigateCommand?.Execute(e.Url);

        }
    }
}
