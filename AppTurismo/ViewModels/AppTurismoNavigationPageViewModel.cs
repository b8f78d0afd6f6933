/*
 * Holds a reference to its navigation page, assignable only within the assembly; the constructor
 * ignores the event aggregator it receives.
 */
using AppTurismo.Events;
using AppTurismo.Views;
using Prism.Events;
using Prism.Mvvm;

namespace AppTurismo.ViewModels
{
    public class AppTurismoNavigationPageViewModel : BindableBase
    {
        public AppTurismoNavigationPage Page
        {
            get;
            internal set;
        }

        public AppTurismoNavigationPageViewModel(IEventAggregator eventAggregator)
        {
        }
    }
}
