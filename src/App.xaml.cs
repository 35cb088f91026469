/*
 * Starts the WPF application by building a Unity container, letting Configuration register types
 * into it, then showing the main window bound to a resolved view model.
 */
using EmbeddedFontEditor.Dependencies;
using EmbeddedFontEditor.ViewModels;
using System.Windows;
using Unity;

namespace EmbeddedFontEditor
{
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            var container = new UnityContainer();
            // This must run before the Resolve call below, which depends on these registrations.
            Configuration.Configure(container);
            new MainWindow { DataContext = container.Resolve<MainWindowViewModel>() }.Show();
        }
    }
}
