/*
 * Tests the sensorial profile page of a product, reached by a fixed chain of taps. Rings on a
 * canvas wheel are turned by touch drags, and choices are sent with OK. The tests then check the
 * sent list, the results summary and the one-time rating against what the server recorded in its
 * Profiles and Ratings. Other tests call the adapter directly to check server refusals.
 * WithLanguage starts the app with a device language taken from an environment variable and
 * restores the cultures afterwards, so beacon content can be checked in English and in its
 * fallback.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using AppTurismo.Controls.SensorialProfile;
using AppTurismo.Managers;
using AppTurismo.Resources;
using Xamarin.Forms;
using Xunit;

namespace AppTurismo.Tests
{
    /// <summary>The sensorial profile wheel of a product and the device language.</summary>
    public class ProfileTests
    {
        // The wheel paints at the screen size (360x640 dp): its centre is on the left edge at y 320, rings 32-125, 125-221, 221-317.
        // Dragging a ring down by 120 degrees brings the item above the arrow onto it.
        const string Ring1Down = "touch canvas 40 251 40 389";
        /// <summary>
        /// The reverse drag of Ring1Down turns ring 1 back up by 120 degrees, bringing back the
        /// item that was under the arrow before.
        /// </summary>
        const string Ring1Up = "touch canvas 40 389 40 251";
        /// <summary>
        /// Both points lie at about 170 dp from the centre (0, 320), inside ring 2 (125-221): dy is
        /// -147 and +147 with dx 85, about -60 and +60 degrees, so the drag turns the ring by 120
        /// degrees.
        /// </summary>
        const string Ring2Down = "touch canvas 85 173 85 467";
        /// <summary>
        /// Both points lie at about 270 dp from the centre, inside ring 3 (221-317): dy is -234 and
        /// +234 with dx 135, again -60 and +60 degrees, a 120 degree turn.
        /// </summary>
        const string Ring3Down = "touch canvas 135 86 135 554";

        /// <summary>
        /// Goes from the home page through a town and its food category to one producer, and
        /// asserts that its profile page opened.
        /// </summary>
        static void OpenProfiles(Phone phone)
        {
            phone.Send("tap I comuni");
            phone.Send("tap Porto San Giorgio");
            phone.Send("tap DOVE MANGIARE");
            phone.Send("tap Cantina Colle Verde");
            Assert.Contains("(SensorialProfileElementPage)", phone.Send("tap Profili"));
        }

        [Fact]
        public void ProfilesChosenOnTheWheelAreSentAnalysedAndTheProductRatedOnce()
        {
            using var phone = new Phone();
            OpenProfiles(phone);
            // Exactly one screen line describes the canvas; Substring(16) removes the "(canvas
            // canvas: " prefix and TrimEnd strips ")" and "\r", leaving a path to a file that must
            // exist.
            var canvas = Assert.Single(phone.Screen.Split('\n'), l => l.StartsWith("(canvas canvas: "));
            Assert.True(File.Exists(canvas.Substring(16).TrimEnd(')', '\r')));

            // with nothing picked on the wheel (a product without descriptors) OK sends nothing
            var profiles = (ViewModels.SensorialProfileElementPageViewModel)Phone.Shown.BindingContext;
            // Clearing the selection makes OK a no-op: no error is shown and the view model does
            // not stay loading.
            profiles.SelectedProfile = null;
            Assert.DoesNotContain("[error]", phone.Send("tap OK"));
            Assert.False(profiles.IsLoading);

            // the sent list is closed, opens empty and closes
            Assert.DoesNotContain("Non hai ancora inviato descrittori", phone.Screen);
            // Each tap on Inviati toggles the list; opened before anything is sent, it shows the
            // empty message.
            Assert.Contains("Non hai ancora inviato descrittori", phone.Send("tap Inviati"));
            Assert.DoesNotContain("Non hai ancora inviato descrittori", phone.Send("tap Inviati"));

            // Fruttato > Frutti rossi > Ciliegia (correct), then back to Floreale > Fiori rossi > Viola (not correct)
            phone.Send(Ring1Down);
            phone.Send(Ring2Down);
            phone.Send(Ring3Down);
            // After the three drags the selected leaf is sent and a confirmation alert appears.
            Assert.Contains("[alert] Inviato: Il descrittore è stato inviato. [Chiudi]", phone.Send("tap OK"));
            phone.Send("alert ok");
            // Keeps the label that is in the sent list now, so after the next send the test can
            // check that it was detached.
            var firstSentLabel = Phone.Descendants(Phone.Descendants(Phone.Shown).OfType<SentProfilesList>().Single()).OfType<SentProfilesLabel>().Single();
            phone.Send(Ring1Up);
            phone.Send("tap OK");
            phone.Send("alert ok");
            Assert.Null(firstSentLabel.SentProfiles); // the label the sent list replaced no longer follows the sent profiles
            // The server records product/profile pairs in the order they were sent, one per
            // successful OK.
            Assert.Equal(new[] { "4/111", "4/222" }, phone.Server.Profiles.Select(p => p["prodotto"] + "/" + p["profilo"]));
            var sent = phone.Send("tap Inviati");
            Assert.Contains("Ciliegia", sent);
            Assert.Contains("Viola", sent);
            phone.Send("tap Inviati");

            // The summary counts sent and correct descriptors but leaves out the correct ones
            // until they are asked for.
            var results = phone.Send("tap Invia");
            Assert.Contains("Hai inviato 2 descrittori", results);
            Assert.Contains("1 su 2 sono corretti", results);
            Assert.DoesNotContain("Cannella", results);
            var correct = phone.Send("tap Mostra i descrittori corretti");
            Assert.Contains("Fragola", correct);
            Assert.Contains("Cannella", correct);

            // The first tap on the empty rating asks for confirmation; accepting fills the image
            // and sends the vote.
            Assert.Contains("[alert] Valutazione: Vuoi inviare la tua valutazione?", phone.Send("tap rating_empty"));
            Assert.Contains("(image rating_full)", phone.Send("alert ok"));
            // Once rated, a further tap asks nothing, and the server holds a single rating.
            Assert.DoesNotContain("[alert]", phone.Send("tap rating_empty"));
            var rating = Assert.Single(phone.Server.Ratings);
            Assert.Equal("4/1", rating["prodotto"] + "/" + rating["voto"]);
        }

        [Fact]
        public void RefusedSendsShowTheErrorAndAnUnconfirmedOrRefusedRatingIsCleared()
        {
            using var phone = new Phone();
            OpenProfiles(phone);
            // The first OK sends the default selection while the server is up; after that the
            // server is stopped so every later send fails.
            phone.Send("tap OK");
            phone.Send("alert ok");
            phone.Server.Dispose();

            phone.Send(Ring3Down);
            Assert.Contains("[alert] Errore: Invio non riuscito. Riprova più tardi. [Chiudi]", phone.Send("tap OK"));
            // The failed send is not counted, so the summary still shows only the earlier
            // successful descriptor.
            Assert.Contains("Hai inviato 1 descrittori", phone.Send("alert ok") + phone.Send("tap Invia"));

            // Cancelling the confirmation leaves the rating empty, and a confirmed send that fails
            // leaves it empty too, so the third tap asks again.
            phone.Send("tap rating_empty");
            Assert.DoesNotContain("rating_full", phone.Send("alert cancel"));
            phone.Send("tap rating_empty");
            Assert.Contains("[alert] Errore: Invio non riuscito.", phone.Send("alert ok"));
            Assert.DoesNotContain("rating_full", phone.Send("alert ok"));
            Assert.Contains("[alert] Valutazione", phone.Send("tap rating_empty"));
        }

        [Fact]
        public void WhatTheServerRefusesComesBackAsAnErrorAndIsNotStored()
        {
            using var phone = new Phone();
            var adapter = AppTurismo.Managers.AppManager.CurrentCytaNiaAdapter;

            // Calls the adapter directly: profile "999" and vote 6 come back as Error while vote 5
            // succeeds, and the server keeps only that vote and no profile.
            Assert.Equal(AppTurismo.Services.CytaNiaResult.ResultStatus.Error, adapter.SendSensorialProfile("4", "999").Result.Status);
            Assert.Equal(AppTurismo.Services.CytaNiaResult.ResultStatus.Error, adapter.SendRating("4", 6).Result.Status);
            Assert.Equal(AppTurismo.Services.CytaNiaResult.ResultStatus.Success, adapter.SendRating("4", 5).Result.Status);
            Assert.Single(phone.Server.Ratings);
            Assert.Empty(phone.Server.Profiles);
        }

        // Starts the app with the device language set, then puts the language and the cultures the app set back.
        static void WithLanguage(string language, Action<Phone> run)
        {
            // The four cultures are saved as a tuple so the finally block can restore them in one
            // assignment.
            var cultures = (CultureInfo.CurrentCulture, CultureInfo.CurrentUICulture, CultureInfo.DefaultThreadCurrentCulture, CultureInfo.DefaultThreadCurrentUICulture);
            // The variable is set before the Phone is built so the app reads it when it starts.
            Environment.SetEnvironmentVariable("APPTURISMO_LANGUAGE", language);
            try
            {
                using var phone = new Phone();
                run(phone);
            }
            finally
            {
                // Clearing the variable and Localization.Culture keeps the language from reaching
                // the tests that run after this one.
                Environment.SetEnvironmentVariable("APPTURISMO_LANGUAGE", null);
                (CultureInfo.CurrentCulture, CultureInfo.CurrentUICulture, CultureInfo.DefaultThreadCurrentCulture, CultureInfo.DefaultThreadCurrentUICulture) = cultures;
                Localization.Culture = null;
            }
        }

        [Fact]
        public void DeviceLanguageReachesTheAppAndTheBeaconContentIsShownInIt()
        {
            WithLanguage("en", phone =>
            {
                Assert.Equal("en", AppManager.CurrentIso2LanguageCode);
                Assert.Equal("en", Localization.Culture.TwoLetterISOLanguageName);
                // The beacon command reports a beacon signal; the Beacon entry then shows its
                // content in the device language.
                phone.Send("beacon B9407F30-F5F8-466E-AFF9-25556B57FE6D 100 1");
                var beacon = phone.Send("tap Beacon");
                Assert.Contains("Welcome to the square", beacon);
                Assert.Contains("You are in the heart of Porto San Giorgio.", beacon);
                Assert.Contains("St George's Church", beacon);
            });
        }

        [Fact]
        public void BeaconContentFallsBackToItsFirstLanguage()
        {
            // No German content exists, so the beacon shows the content's first language.
            WithLanguage("de", phone =>
            {
                Assert.Equal("de", AppManager.CurrentIso2LanguageCode);
                phone.Send("beacon B9407F30-F5F8-466E-AFF9-25556B57FE6D 100 1");
                var beacon = phone.Send("tap Beacon");
                Assert.Contains("Benvenuti in piazza", beacon);
                Assert.Contains("Museo del Mare", beacon);
            });
        }
    }
}
