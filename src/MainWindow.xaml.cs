/*
 * Code-behind of the main window; it only loads the layout defined in XAML.
 */
using System.Windows;

namespace EmbeddedFontEditor
{
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            this.InitializeComponent();
        }
    }
}
