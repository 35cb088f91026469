/*
 * Backs the dialog that generates glyphs from a system font. The user picks a font through the
 * Windows Forms font dialog, and the choice is kept and announced through FontDesc. OK closes the
 * dialog with true only once a font has been chosen.
 */
using EmbeddedFontEditor.Infrastructure;
using EmbeddedFontEditor.ViewModels.Interfaces;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Drawing;

namespace EmbeddedFontEditor.ViewModels
{
    public class NewFromFontWindowViewModel : INotifyPropertyChanged
    {
		Font font;
		readonly INewFromFontWindowAccess access;


		void DoCancel()
		{
			this.access.CloseDialog(false);
		}


		/// <summary>
		/// Without a font, OK only shows a hint and keeps the dialog open, so a caller that sees
		/// true can rely on Font being set.
		/// </summary>
		void DoOk()
		{
			if (this.font == null)
			{
				MessageBox.Show(
					"Choose font first!",
					"Embedded font editor",
					MessageBoxButton.OK,
					MessageBoxImage.Asterisk
				);
				return;
			}
			this.access.CloseDialog(true);
		}


		void DoChooseFont()
		{
			var dialog = new System.Windows.Forms.FontDialog();
			var result = dialog.ShowDialog();
			if (result == System.Windows.Forms.DialogResult.OK)
			{
				this.font = dialog.Font;
				OnPropertyChanged("FontDesc");
			}
		}


		protected void OnPropertyChanged(string name)
		{
			this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
		}


		public NewFromFontWindowViewModel(INewFromFontWindowAccess access)
		{
			this.access = access;
			ChooseFontCommand = new SimpleCommand(obj => DoChooseFont());
			OkCommand = new SimpleCommand(obj => DoOk());
			CancelCommand = new SimpleCommand(obj => DoCancel());
		}


		public ICommand ChooseFontCommand { get; }
		public ICommand OkCommand { get; }
		public ICommand CancelCommand { get; }

		public Font Font => this.font;

		/// <summary>
		/// Formatted as the name followed by the size in parentheses, or (none) before any choice.
		/// </summary>
		public string FontDesc => this.Font == null ? "(none)" : string.Format("{0} ({1})", Font.Name, Font.Size);

		public event PropertyChangedEventHandler PropertyChanged;
	}
}
