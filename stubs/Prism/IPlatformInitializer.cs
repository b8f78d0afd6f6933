// Stand-in for Prism.Forms (namespace Prism): the platform head's hook into the app's container set-up.
using Prism.Ioc;

namespace Prism
{
    public interface IPlatformInitializer
    {
        void RegisterTypes(IContainerRegistry containerRegistry);
    }
}
