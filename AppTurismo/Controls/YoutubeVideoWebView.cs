namespace AppTurismo.Controls
{
    /// <summary>
    /// WebView of an external video player: links other than the page itself go to NavigateCommand, as in DetailElementWebView
    /// </summary>
    public class YoutubeVideoWebView : DetailElementWebView
    {
    }
}
