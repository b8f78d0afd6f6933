/*
 * Drives the app through a simulated phone with text commands such as tap, link, back and menu,
 * and checks the detail screens. It covers the rendered HTML, a buttons bar that shows only what
 * an element has, the pages each button pushes, links handed to the platform as "[open]" lines,
 * and the tutorial popup. Each test makes its own Phone in a using block, reaches a page with
 * Open, then asserts on Phone.Shown and on the screen text that Send returns.
 */
using AppTurismo.ViewModels;
using AppTurismo.Views;
using Xamarin.Forms;
using Xunit;

namespace AppTurismo.Tests
{
    public class DetailTests
    {
        /// <summary>
        /// Sends one "tap" per label, in the given order. Each label must be on the screen the
        /// previous tap reached. With no labels nothing is sent.
        /// </summary>
        static void Open(Phone phone, params string[] taps)
        {
            foreach (var tap in taps)
                phone.Send("tap " + tap);
        }

        [Fact]
        public void DetailPageShowsItsHtmlAndItsButtonsMapLinkAndMultimediaOpenWhatTheyName()
        {
            using var phone = new Phone();
            Open(phone, "Il territorio", "La storia");

            Assert.IsType<DetailElementPage>(Phone.Shown);
            // The header image, the map link and the title are printed in this order, each on its
            // own line.
            Assert.Contains("(image storia_header.jpg)\n[Guarda sulla mappa -> evvitix://location]\nLa storia del Fermano", phone.Screen);
            Assert.Contains("Colonia romana dal 264 a.C.", phone.Screen);
            // The app's own location link becomes a geo: URI built from the element's coordinates,
            // with its title as the query. An ordinary web link is opened unchanged.
            Assert.Contains("[open] geo:43.1605,13.7181?q=La storia del Fermano", phone.Send("link evvitix://location"));
            Assert.Contains("[open] https://www.example.org/storia", phone.Send("link https://www.example.org/storia"));

            // The Multimedia menu is hidden at first. One tap shows it, tapping an entry opens
            // that entry's file, and a second tap on Multimedia hides the menu again.
            Assert.DoesNotContain("Audioguida", phone.Screen);
            Assert.Contains("Audioguida", phone.Send("tap Multimedia"));
            Assert.Contains("[open] https://www.example.org/storia/audioguida.mp3", phone.Send("tap Audioguida"));
            Assert.DoesNotContain("Audioguida", phone.Send("tap Multimedia"));

            Assert.Contains("Dal mare al colle", phone.Send("tap Percorsi"));
            // Each button pushes its page over the detail page, so back returns to the detail
            // before the next button is tried.
            phone.Send("back");
            Assert.Contains("Osteria del Duomo", phone.Send("tap Dove mangiare"));
            Assert.IsType<ListElementPage>(Phone.Shown);
            phone.Send("back");
            Assert.Contains("B&B Le Mura", phone.Send("tap Dove dormire"));
            phone.Send("back");
            Assert.Contains("Fondazione:", phone.Send("tap Info utili"));
            Assert.IsType<DetailElementExtraInfosPage>(Phone.Shown);
            phone.Send("back");
            Assert.Contains("(image storia_2.jpg)", phone.Send("tap Gallery"));
            Assert.IsType<DetailElementGalleryPage>(Phone.Shown);
        }

        [Fact]
        public void DetailPageOfAnElementWithoutListsInfosOrGalleryHidesTheButtonsBar()
        {
            using var phone = new Phone();
            // Info on the itinerary's map opens the itinerary's own detail page. That element has
            // no lists, infos, gallery, location or media, so none of the bar's buttons may
            // appear.
            Open(phone, "Gli itinerari", "Dal mare al colle", "Info");

            Assert.IsType<DetailElementPage>(Phone.Shown);
            Assert.Contains("Dal porto al Duomo di Fermo", phone.Screen);
            Assert.DoesNotContain("Percorsi", phone.Screen);
            Assert.DoesNotContain("Guarda sulla mappa", phone.Screen);
            Assert.DoesNotContain("Multimedia", phone.Screen);
        }

        [Fact]
        public void DetailWithGalleryShowsGalleryTextPlacesAndOnlyTheButtonsTheElementHas()
        {
            using var phone = new Phone();
            Open(phone, "I comuni", "Porto San Giorgio", "LUOGHI DA VISITARE", "Chiesa di San Giorgio");

            Assert.IsType<DetailWithGalleryElementPage>(Phone.Shown);
            Assert.Equal(270, ((DetailWithGalleryElementPageViewModel)Phone.Shown.BindingContext).HeaderCarouselHeight); // 360 dp wide x 768 / 1024
            // The carousel shows its first image, with one indicator per image and the first one
            // filled.
            Assert.Contains("(image poi_1_b.jpg)\n(indicators ●○○)", phone.Screen);
            Assert.Contains("\nCostruita nel Settecento", phone.Screen);
            // This element has no booking and no sensorial profile, so neither button is drawn.
            Assert.DoesNotContain("Prenota", phone.Screen);
            Assert.DoesNotContain("Profili", phone.Screen);
            Assert.Contains("[open] geo:43.184,13.796?q=Chiesa di San Giorgio", phone.Send("tap Naviga"));
            Assert.Contains("chiesa-san-giorgio", phone.Send("tap Video"));
            phone.Send("back");
            // AR opens an about page instead of a camera view.
            Assert.Contains("Scarica l'app", phone.Send("tap AR"));
            Assert.IsType<AboutElementPage>(Phone.Shown);

            // "menu" goes back to the main menu, so Open can start again from the home list.
            phone.Send("menu");
            Open(phone, "Gli eventi", "Festa del Mare");
            // An event with seats shows the count under its title and a Prenota button that opens
            // the booking address. The next event has neither seats nor a gallery, so both are
            // left out.
            Assert.Contains("Festa del Mare\nPosti disponibili: 25", phone.Screen);
            Assert.Contains("[open] https://prenota.cytania.example/eventi/1", phone.Send("tap Prenota"));
            phone.Send("back");
            phone.Send("tap Concerto in Piazza");
            Assert.DoesNotContain("Posti disponibili", phone.Screen);
            Assert.DoesNotContain("(indicators", phone.Screen);

            phone.Send("menu");
            Open(phone, "I comuni", "Porto San Giorgio", "DOVE MANGIARE", "Cantina Colle Verde", "Profili");
            Assert.IsType<SensorialProfileElementPage>(Phone.Shown);
        }

        [Fact]
        public void InfosOpenPhoneMailAndWebsiteAndTheGalleryOpensTheTappedImage()
        {
            using var phone = new Phone();
            Open(phone, "I comuni", "Porto San Giorgio", "LUOGHI DA VISITARE", "Chiesa di San Giorgio", "Info");

            Assert.IsType<DetailElementExtraInfosPage>(Phone.Shown);
            Assert.Contains("[open] tel:+39 0734 000001", phone.Send("tap +39 0734 000001"));
            Assert.Contains("[open] mailto:parrocchia@example.org", phone.Send("tap parrocchia@example.org"));
            Assert.Contains("[open] http://www.example.org/sangiorgio", phone.Send("tap www.example.org/sangiorgio"));
            // Opening hours are plain text, so tapping them opens nothing.
            Assert.Contains("[nothing to tap shows]", phone.Send("tap 8-12, 16-19"));

            phone.Send("menu");
            Open(phone, "Il territorio", "La storia", "Gallery");
            // Two indicators are shown because this gallery holds two images.
            Assert.Contains("(indicators ●○)", phone.Screen);
            // Tapping an image opens a viewer with only that image, so the first image is gone
            // from the screen.
            Assert.Contains("(image storia_2.jpg)", phone.Send("tap storia_2.jpg"));
            Assert.IsType<ImageViewerPage>(Phone.Shown);
            Assert.DoesNotContain("storia_1", phone.Screen);
        }

        [Fact]
        public void TutorialPopupShowsUntilClosedAndTheToolbarItemOpensTheTutorial()
        {
            using var phone = new Phone();

            // At start the home page shows both the Tutorial toolbar item and the popup image.
            Assert.Contains("[toolbar] Tutorial", phone.Screen);
            Assert.Contains("(image home_tutorial_popup.png)", phone.Screen);
            // Closing the popup stores tutorialShown in the application properties, which is why
            // the popup stays hidden when home is shown again after back.
            Assert.DoesNotContain("home_tutorial_popup", phone.Send("tap home_tutorial_popup.png"));
            Assert.Equal(true, Application.Current.Properties["tutorialShown"]);
            phone.Send("tap Il territorio");
            Assert.DoesNotContain("home_tutorial_popup", phone.Send("back"));

            Assert.Contains("(web https://www.youtube.com/embed/cytania-tutorial)", phone.Send("tap Tutorial"));
            Assert.IsType<ExternalVideoElementPage>(Phone.Shown);
        }
    }
}
