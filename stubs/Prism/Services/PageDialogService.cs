// Stand-in for Prism.Forms (Prism.Services): alerts shown through Page.DisplayAlert on the page the user sees.
using System.Threading.Tasks;
using Prism.Navigation;

namespace Prism.Services
{
    public interface IPageDialogService
    {
        Task DisplayAlertAsync(string title, string message, string cancelButton);

        Task<bool> DisplayAlertAsync(string title, string message, string acceptButton, string cancelButton);
    }

    public class PageDialogService : IPageDialogService
    {
        public Task DisplayAlertAsync(string title, string message, string cancelButton)
        {
            return PageUtilities.CurrentVisiblePage()?.DisplayAlert(title, message, cancelButton) ?? Task.CompletedTask;
        }

        public Task<bool> DisplayAlertAsync(string title, string message, string acceptButton, string cancelButton)
        {
            return PageUtilities.CurrentVisiblePage()?.DisplayAlert(title, message, acceptButton, cancelButton) ?? Task.FromResult(false);
        }
    }
}
