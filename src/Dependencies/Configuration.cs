/*
 * Registers ExportService with a container-controlled lifetime, so each resolve from this
 * container shares one instance.
 */
using EmbeddedFontEditor.Services;
using Unity;
using Unity.Lifetime;

namespace EmbeddedFontEditor.Dependencies
{
    public static class Configuration
    {
        public static void Configure(IUnityContainer container)
        {
            _ = container.RegisterType<ExportService>(new ContainerControlledLifetimeManager());
        }
    }
}
