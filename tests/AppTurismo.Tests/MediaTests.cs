/*
 * Drives the app through a Phone, sending text commands such as tap, type, link and back and
 * checking the returned screen text for markers of pages, images, sliders, web sources, opened
 * links and evaluated scripts. Each test builds its own Phone and disposes it at the end. The
 * video test also changes the VideoPlayerControl directly, posting each change to the main thread,
 * and sleeps so playback can reach its end. Views pulls the analytics lines out of a screen so the
 * last test can check exactly which page views each step logged.
 */
using System.Linq;
using System.Text.RegularExpressions;
using AppTurismo.Controls;
using Xamarin.Forms;
using Xunit;

namespace AppTurismo.Tests
{
    /// <summary>Video, external video, about and web pages, and the analytics of every page shown.</summary>
    public class MediaTests
    {
        /// <summary>
        /// Multiline lets ^ and $ match at every line, and Trim drops a trailing carriage return
        /// left before $; for example the line "[analytics] CytaNia [home]" yields "CytaNia
        /// [home]".
        /// </summary>
        static string[] Views(string output) => Regex.Matches(output, @"^\[analytics\] (.*)$", RegexOptions.Multiline).Select(m => m.Groups[1].Value.Trim()).ToArray();

        [Fact]
        public void VideoPlaysThroughTheRendererAndItsSliderAndPlayButtonActOnIt()
        {
            using var phone = new Phone();

            // the packaged video (5 s on the player stand-in) plays: the pause button shows, and pauses it
            var screen = phone.Send("tap Il video");
            Assert.Contains("(VideoElementPage)", screen);
            Assert.Contains("(image media_pause.png)", screen);
            // Tapping the pause image pauses playback, so the play image replaces it.
            Assert.Contains("(image media_play.png)", phone.Send("tap media_pause.png"));

            // The slider range is the 5 s duration in milliseconds, so typing 2500 seeks to the
            // middle and the slider shows that position.
            Assert.Contains("(slider 0-5000: 2500) (TimelineSlider)", phone.Send("type TimelineSlider 2500"));
            Assert.Contains("(image media_pause.png)", phone.Send("tap media_play.png"));
            // Resumed at 2500 ms, 3 s of real time passes the 5000 ms end, so the slider should
            // rest at its maximum and the button should go back to play.
            System.Threading.Thread.Sleep(3000);
            screen = phone.Send("");
            Assert.Contains("(slider 0-5000: 5000) (TimelineSlider)", screen);
            Assert.Contains("(image media_play.png)", screen);

            // a new source after one was prepared plays instead (the splash: 3 s); stopped, it plays again when resumed
            var player = Phone.Shown.FindByName<VideoPlayerControl>("VideoPlayer");
            // Control properties are changed on the main thread, and the empty Send that follows
            // reads the screen after the change.
            Device.BeginInvokeOnMainThread(() => player.FileSource = "embedded://splash.mp4");
            // The new source resets the range to its own 3000 ms and the position to 0.
            Assert.Contains("(slider 0-3000: 0) (TimelineSlider)", phone.Send(""));
            Device.BeginInvokeOnMainThread(player.stopPlaying);
            Assert.Contains("(image media_play.png)", phone.Send(""));
            Device.BeginInvokeOnMainThread(player.resumePlaying);
            Assert.Contains("(image media_pause.png)", phone.Send(""));
            // Resumed from 0, 3 s is enough for the position to reach the 3000 ms end.
            System.Threading.Thread.Sleep(3000);
            Assert.Contains("(slider 0-3000: 3000) (TimelineSlider)", phone.Send(""));
            Assert.Contains("(HomeElementPage)", phone.Send("back"));
        }

        [Fact]
        public void ExternalVideoOpensLinksOutsideAndPausesWhenLeft()
        {
            using var phone = new Phone();

            // The external video page shows its embed address in a web view.
            Assert.Contains("(web https://www.youtube.com/embed/cytania-intervista)", phone.Send("tap Intervista"));
            // A link to any other address is handed outside ([open]) and the in-page navigation is
            // cancelled.
            var screen = phone.Send("link https://www.youtube.com/watch?v=cytania");
            Assert.Contains("[open] https://www.youtube.com/watch?v=cytania", screen);
            Assert.Contains("[link cancelled]", screen);
            Assert.Contains("[web loads]", phone.Send("link https://www.youtube.com/embed/cytania-intervista"));
            // Leaving the page runs pauseVideo(); in the web view before the home page returns.
            screen = phone.Send("back");
            Assert.Contains("[eval] pauseVideo();", screen);
            Assert.Contains("(HomeElementPage)", screen);
        }

        [Fact]
        public void AboutShowsItsTextAndFollowsGetappToolbarAndOutsideLinks()
        {
            using var phone = new Phone();

            var screen = phone.Send("tap Il progetto");
            Assert.Contains("[toolbar] Multimedia", screen);
            Assert.Contains("CytaNia raccoglie luoghi", screen);
            Assert.Contains("[Crediti -> toolbar://]", screen);

            // the more-info element: from the toolbar item and from the toolbar:// link; its source is a URL
            Assert.Contains("(web https://www.example.org/cytania/crediti)", phone.Send("tap Multimedia"));
            // Going back between the two routes makes both start from the about page.
            phone.Send("back");
            Assert.Contains("(web https://www.example.org/cytania/crediti)", phone.Send("link toolbar://"));
            phone.Send("back");

            Assert.Contains("[open] https://www.example.org/cytania", phone.Send("link https://www.example.org/cytania"));
            // market:// cannot open on the device: the fallback opens and the page goes back
            screen = phone.Send("link getapp://arvr");
            Assert.Contains("[open] https://apps.example/solvidexmedia-android", screen);
            Assert.DoesNotContain("[open] market:", screen);
            Assert.Contains("(HomeElementPage)", screen);
        }

        [Fact]
        public void WebviewShowsItsSourceAndOpensOtherPagesOutside()
        {
            using var phone = new Phone();

            Assert.Contains("(web https://meteo.example.org/fermo)", phone.Send("tap Previsioni"));
            // A link to another host opens outside and is cancelled, and the web view stays on its
            // own source.
            var screen = phone.Send("link https://www.example.org/altrove");
            Assert.Contains("[open] https://www.example.org/altrove", screen);
            Assert.Contains("[link cancelled]", screen);
            Assert.Contains("(web https://meteo.example.org/fermo)", screen);
            // A link to the page's own source loads inside the web view and opens nothing outside.
            screen = phone.Send("link https://meteo.example.org/fermo");
            Assert.Contains("[web loads]", screen);
            Assert.DoesNotContain("[open]", screen);
        }

        [Fact]
        public void EveryPageShownIsLoggedOnce()
        {
            using var phone = new Phone();

            // Each step is compared as a whole array, so a page logged twice or a missing view
            // fails.
            Assert.Equal(new[] { "CytaNia [home]" }, Views(phone.Screen));
            Assert.Equal(new[] { "Il video [video]" }, Views(phone.Send("tap Il video")));
            // Coming back to a page logs it again, not only the first time it is shown.
            Assert.Equal(new[] { "CytaNia [home]" }, Views(phone.Send("back")));
            Assert.Equal(new[] { "Intervista [externalvideo]" }, Views(phone.Send("tap Intervista")));
            phone.Send("back");
            Assert.Equal(new[] { "Meteo [webview]" }, Views(phone.Send("tap Previsioni")));
            phone.Send("back");
            Assert.Equal(new[] { "Il progetto [about]" }, Views(phone.Send("tap Il progetto")));
            // The credits element opened from the toolbar is logged under the same about type.
            Assert.Equal(new[] { "Crediti [about]" }, Views(phone.Send("tap Multimedia")));
            Assert.Equal(new[] { "Il progetto [about]" }, Views(phone.Send("back")));
        }
    }
}
