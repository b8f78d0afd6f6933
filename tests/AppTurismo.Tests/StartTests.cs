/*
 * Tests app start-up: the loading page with no server, its error alert, and its retry once the
 * server is up. A second test checks the home page tiles, the header height and the burger menu
 * entries, opening one list and one of its details.
 */
using AppTurismo.ViewModels;
using AppTurismo.Views;
using Xamarin.Forms;
using Xunit;

namespace AppTurismo.Tests
{
    public class StartTests
    {
        [Fact]
        public void LoadingPageComesUpBoundAndRetriesUntilTheServerAnswers()
        {
            using var phone = new Phone(serverUp: false);

            var loading = Assert.IsType<LoadingPage>(Application.Current.MainPage);
            Assert.IsType<LoadingPageViewModel>(loading.BindingContext);
            // With no server, the constructor's wait for the splash stops at the error alert.
            Assert.Contains("[alert]", phone.Screen);

            Assert.Contains("[Riprova]", phone.Send("alert ok"));
            phone.StartServer();
            // Retrying after the server starts goes through the splash again, and AwaitSplash
            // waits until the loading page is replaced by the menu page.
            phone.Send("tap Riprova");
            phone.AwaitSplash();
            Assert.Contains("I comuni", phone.Screen);
            Assert.IsAssignableFrom<MasterDetailPage>(Application.Current.MainPage);
        }

        [Fact]
        public void HomeShowsItsTilesAndTheBurgerMenuOpensEachEntry()
        {
            using var phone = new Phone();

            Assert.Contains("Gli eventi", phone.Screen);
            Assert.Equal(720, ((HomeElementPageViewModel)Phone.Shown.BindingContext).HeaderHeight); // 1500 x 720 pixels / (750 x density 2)
            Assert.Contains("Scopri il Fermano", phone.Send("menu"));
            phone.Send("tap Gli eventi");
            var nav = (NavigationPage)((MasterDetailPage)Application.Current.MainPage).Detail;
            Assert.IsType<ListElementPage>(nav.CurrentPage);
            // The events list shows its rows, and one row opens a detail page that back leaves.
            Assert.Contains("- row 1", phone.Screen);
            Assert.Contains("(DetailWithGalleryElementPage)", phone.Send("tap Festa del Mare"));
            Assert.Contains("(ListElementPage)", phone.Send("back"));
        }
    }
}
