/*
 * Keeps the service provider and hands it to Ioc.Default, which must be configured once, before
 * any view model resolves services.
 */
using CommunityToolkit.Mvvm.DependencyInjection;

namespace StorageService.UICore
{
    public static class Bootstrapper
    {
        public static IServiceProvider ServiceProvider { get; private set; }

        public static void SetServiceProvider(IServiceProvider serviceProvider)
        {
            ServiceProvider = serviceProvider;
            Ioc.Default.ConfigureServices(ServiceProvider);
        }
    }
}
