/*
 * Backs the new-font dialog by holding the size, offsets and advance given to every blank glyph.
 * Its defaults of 5x5, offset 0,0 and advance 6 match those of InitGlyphs, and it closes the
 * dialog through the access interface with true for OK and false for Cancel.
 */
using EmbeddedFontEditor.Infrastructure;
using EmbeddedFontEditor.ViewModels.Interfaces;
using System;
using System.Windows.Input;

namespace EmbeddedFontEditor.ViewModels
{
    public class NewDefaultWindowViewModel
    {
		readonly INewDefaultWindowAccess access;


		void DoCancel()
		{
			access.CloseDialog(false);
		}


		void DoOk()
		{
			access.CloseDialog(true);
		}


		public NewDefaultWindowViewModel(INewDefaultWindowAccess access)
		{
			this.access = access ?? throw new ArgumentNullException(nameof(access));

			Width = 5;
			Height = 5;
			OffsetX = 0;
			OffsetY = 0;
			Delta = 6;

			OkCommand = new SimpleCommand(obj => DoOk());
			CancelCommand = new SimpleCommand(obj => DoCancel());
		}


		public ICommand OkCommand { get; }
		public ICommand CancelCommand { get; }

		public uint Width { get; set; }
		public uint Height { get; set; }
		public int OffsetX { get; set; }
		public int OffsetY { get; set; }
		public uint Delta { get; set; }
	}
}
