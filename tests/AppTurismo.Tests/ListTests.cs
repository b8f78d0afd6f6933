/*
 * Checks list pages and the matching rules behind them. The UI tests cover the events list rows,
 * the text search, the filters page with switches and a drop-down, and the distance page reached
 * from a detail's food list, asserting on the text each Send returns. The last two tests build
 * ListElementFilter and BaseElement objects in memory and call IsInFilters and IsInTextSearch
 * directly, with no Phone.
 */
using System.Collections.Generic;
using AppTurismo.Model.Elements;
using AppTurismo.Views;
using Xunit;

namespace AppTurismo.Tests
{
    public class ListTests
    {
        [Fact]
        public void EventsListSearchesFiltersAndOpensARow()
        {
            using var phone = new Phone();

            var list = phone.Send("tap Gli eventi");
            // Rows are numbered from 1 and show the title, town, date and thumbnail on separate
            // lines. Carriage returns are stripped so the "\n" pattern matches whatever line
            // endings the screen uses.
            Assert.Contains("- row 1\nConcerto in Piazza del Popolo\nFermo\n20/07/26\n(image evento_2_mini.jpg)", list.Replace("\r", ""));
            Assert.Contains("- row 2\nFesta del Mare\nPorto San Giorgio", list.Replace("\r", ""));

            // "type Cerca ..." fills the field labelled Cerca. The lowercase "fest" still finds
            // "Festa", so matching ignores case.
            var found = phone.Send("type Cerca fest");
            Assert.Contains("Festa del Mare", found);
            Assert.DoesNotContain("Concerto", found);
            Assert.Contains("Nessun risultato", phone.Send("type Cerca zzz"));
            // Clearing the search restores every row, so the filter steps below start from the
            // full list.
            phone.Send("type Cerca ");

            // check-box filter as switches, drop-down filter with its clear button; applying goes back and re-filters
            Assert.Contains("Fermo\n(switch on)", phone.Send("tap Multimedia").Replace("\r", ""));
            Assert.IsType<ListElementFiltersPage>(Phone.Shown);
            // Turning the Fermo switch off drops the concert held in Fermo once the filters are
            // applied.
            phone.Send("tap Fermo");
            var filtered = phone.Send("tap Applica");
            Assert.IsType<ListElementPage>(Phone.Shown);
            Assert.Contains("Festa del Mare", filtered);
            Assert.DoesNotContain("Concerto", filtered);

            // The filters page reopens with Fermo still off, and tapping it turns it back on. From
            // then on only the drop-down choice narrows the list.
            phone.Send("tap Multimedia");
            phone.Send("tap Fermo");
            Assert.Contains("<Seleziona la tipologia: musica>", phone.Send("type Seleziona la tipologia musica"));
            // The clear icon empties the drop-down's choice.
            Assert.Contains("<Seleziona la tipologia: >", phone.Send("tap ic_clear_black_24dp.png"));
            phone.Send("type Seleziona la tipologia musica");
            var music = phone.Send("tap Applica");
            Assert.Contains("Concerto", music);
            Assert.DoesNotContain("Festa del Mare", music);

            Assert.Contains("Musiche di Rossini", phone.Send("tap Concerto"));
            Assert.IsType<DetailWithGalleryElementPage>(Phone.Shown);
        }

        [Fact]
        public void FoodNearADetailOpensWithTheDistanceFilterAndNarrowsByKm()
        {
            using var phone = new Phone();
            phone.Send("tap Il territorio");
            phone.Send("tap La storia");

            // The food list opened from a detail holds places at several distances from that
            // detail.
            var food = phone.Send("tap Dove mangiare");
            Assert.Contains("Cantina San Marco", food);
            Assert.Contains("Osteria del Duomo", food);

            // with a distance set, the toolbar item opens the distance page instead of the filters
            Assert.Contains("DISTANZA DA LA STORIA", phone.Send("tap Multimedia"));
            Assert.IsType<ListElementDistanceFilterPage>(Phone.Shown);
            // Setting the slider to 2 and applying keeps the place within 2 km and drops the one
            // farther away.
            phone.Send("type _sliderValue 2");
            var near = phone.Send("tap Applica");
            Assert.IsType<ListElementPage>(Phone.Shown);
            Assert.Contains("Osteria del Duomo", near);
            Assert.DoesNotContain("Cantina San Marco", near);

            // the search and the distance narrow the list together, whichever is set last
            Assert.DoesNotContain("Cantina San Marco", phone.Send("type Cerca a"));
            phone.Send("type Cerca Cantina");
            phone.Send("tap Multimedia");
            // After searching "Cantina", reapplying the distance leaves no row, since no place
            // within 2 km matches the search.
            Assert.Contains("Nessun risultato", phone.Send("tap Applica"));
        }

        [Fact]
        public void AnEmptyDropDownLetsAllThroughWhileEmptyCheckboxesLetNoneThrough()
        {
            // With no display type given, the filter is a drop-down.
            var dropDown = new ListElementFilter("tag", "TIPO", "Scegli");
            dropDown.AddOption("sagra");
            dropDown.AddOption("musica");
            var boxes = new ListElementFilter("comune", "COMUNE", "Scegli", ListElementFilter.FilterDisplayType.Checkboxes);
            boxes.AddOption("Fermo");
            boxes.AddOption("Pedaso");
            var element = new BaseElement();
            element.AddFilterMatch("tag", "sagra");
            element.AddFilterMatch("comune", "Fermo");
            var filters = new List<ListElementFilter> { dropDown, boxes };

            Assert.True(boxes.Options.TrueForAll(o => o.Selected));  // check-boxes start all selected
            // Every check-box is on and no drop-down option is picked, so the element passes both
            // filters.
            Assert.True(element.IsInFilters(filters));

            dropDown.Options[1].Selected = true;                      // "musica" picked
            // Once a drop-down option is picked, only elements whose "tag" match equals that
            // option pass.
            Assert.False(element.IsInFilters(filters));
            dropDown.Options[1].Selected = false;

            // With every check-box off, no element can pass the check-box filter, even one that
            // matches a box.
            boxes.Options.ForEach(o => o.Selected = false);
            Assert.False(element.IsInFilters(filters));
            // An element with no filter matches at all still passes a drop-down with nothing
            // picked.
            Assert.True(new BaseElement().IsInFilters(new List<ListElementFilter> { dropDown }));
        }

        [Fact]
        public void ASearchLeavesOutAnElementWithoutTitle()
        {
            // An element with no title never matches a word, while a blank query lets even that
            // element through.
            Assert.False(new BaseElement().IsInTextSearch("festa"));
            Assert.True(new BaseElement().IsInTextSearch(" "));
        }
    }
}
