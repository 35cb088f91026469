/*
 * Dialog window that creates its view model with itself as the INewDefaultWindowAccess and binds
 * to that view model, so the view model can end the dialog through CloseDialog.
 */
using EmbeddedFontEditor.ViewModels;
using EmbeddedFontEditor.ViewModels.Interfaces;
using System.Windows;

namespace EmbeddedFontEditor
{
    public partial class NewDefaultWindow : Window, INewDefaultWindowAccess
    {
        public NewDefaultWindow()
        {
            this.InitializeComponent();
            this.ViewModel = new NewDefaultWindowViewModel(this);
            this.DataContext = this.ViewModel;
        }

        public NewDefaultWindowViewModel ViewModel { get; }

        /// <summary>
        /// Setting DialogResult on a window opened with ShowDialog closes it and hands ok back to
        /// the caller.
        /// </summary>
        public void CloseDialog(bool ok)
        {
            this.DialogResult = ok;
        }
    }
}
