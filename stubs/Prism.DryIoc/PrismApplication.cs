// Stand-in for Prism.DryIoc.Forms (Prism.DryIoc.PrismApplication): the Prism 7 start-up of a Forms application:
// container, required services, platform then app registrations, then OnInitialized.
using Prism.Events;
using Prism.Ioc;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;
using Xamarin.Forms;

namespace Prism.DryIoc
{
    public abstract class PrismApplication : Application
    {
        private readonly DryIocContainerExtension _container = new DryIocContainerExtension();

        protected PrismApplication(IPlatformInitializer initializer = null)
        {
            if (Current != this)
                Current = this;
            ViewModelLocationProvider.SetDefaultViewModelFactory(_container.ResolveViewModelForView);

            _container.RegisterInstance(typeof(IContainerExtension), _container);
            _container.RegisterInstance(typeof(IContainerProvider), _container);
            _container.RegisterInstance(typeof(IContainerRegistry), _container);
            _container.RegisterSingleton(typeof(IEventAggregator), typeof(EventAggregator));
            // Prism also registers IDeviceService, IDependencyService, module and logging services
            // here, but this stub registers only these.
            _container.Register(typeof(IPageDialogService), typeof(PageDialogService));
            _container.Register(typeof(INavigationService), typeof(PageNavigationService));
            initializer?.RegisterTypes(_container);
            RegisterTypes(_container);

            NavigationService = (INavigationService)_container.Resolve(typeof(INavigationService));
            OnInitialized();
        }

        /// <summary>The application's navigation service: bound to no page, it navigates from Application.MainPage.</summary>
        protected INavigationService NavigationService { get; set; }

        protected abstract void RegisterTypes(IContainerRegistry containerRegistry);

        protected abstract void OnInitialized();
    }
}
