/*
 * Holds the editable font as a collection of glyph models and exposes every editing action to the
 * main window as a command. The collection starts as 256 blank glyphs, and opening a file,
 * creating from a system font or resetting replaces its contents. The tracked filename decides
 * whether Save writes directly or asks for a path. Files hold a 32-bit glyph count followed by
 * each glyph's own record, and OpenFont reads them in the same order SaveFont writes them.
 * Per-glyph tools act on CurrentGlyph, and on CopySource when copying, while bulk tools loop over
 * all glyphs; most edits that rewrite pixel data end with NotifyChanged so the view redraws.
 */
using EmbeddedFontEditor.Enums;
using EmbeddedFontEditor.Infrastructure;
using EmbeddedFontEditor.Models;
using EmbeddedFontEditor.Services;
using EmbeddedFontEditor.Tools;
using Microsoft.Win32;
using System;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Drawing;
using System.IO;
using System.Windows;
using System.Windows.Input;

namespace EmbeddedFontEditor.ViewModels
{
	public class MainWindowViewModel : INotifyPropertyChanged
	{
		/// <summary>
		/// The single collection exposed through Glyphs. InitGlyphs swaps in a new instance, while
		/// the other loaders clear and refill it in place.
		/// </summary>
		ObservableCollection<GlyphModel> glyphs;
		/// <summary>
		/// Path of the file last opened or saved. It is null after a new font or a failed open,
		/// which makes DoSave fall through to Save As.
		/// </summary>
		string filename;
		readonly ExportService exportService;


		/// <summary>
		/// Builds 256 glyphs, one for each byte code 0 to 255, all sharing the given size, offsets
		/// and advance. Glyphs is raised because a new collection instance replaces the one
		/// bindings already hold.
		/// </summary>
		void InitGlyphs(uint width = 5, uint height = 5, int offsetX = 0, int offsetY = 0, uint delta = 6)
		{
			glyphs = new ObservableCollection<GlyphModel>();
			for (int i = 0; i < 256; ++i)
			{
				var glyph = new GlyphModel()
				{
					Code = (byte)i,
					Width = width,
					Height = height,
					OffsetX = offsetX,
					OffsetY = offsetY,
					Delta = delta,
				};
				glyphs.Add(glyph);
			}
			OnPropertyChanged("Glyphs");
		}


		void OpenFont(string filename)
		{
			try
			{
				using (var reader = new BinaryReader(new FileStream(filename, FileMode.Open, FileAccess.Read)))
				{
					var glyphsCount = reader.ReadInt32();
					// The collection is emptied before reading, so a failure partway through
					// leaves it partial until the catch rebuilds the defaults.
					glyphs.Clear();
					for (int i = 0; i < glyphsCount; ++i)
					{
						var glyph = new GlyphModel();
						glyph.ReadFromStream(reader);
						glyphs.Add(glyph);
					}
				}
				// The filename is kept only after the whole file has been read without an
				// exception.
				this.filename = filename;
			}
			catch
			{
				// Any read failure resets to 256 default glyphs and forgets the path, so a later
				// Save asks for a new name.
				InitGlyphs();
				this.filename = null;
				MessageBox.Show("Cannot open embedded font file!", "Embedded font editor", MessageBoxButton.OK, MessageBoxImage.Hand);
			}
		}


		void SaveFont(string filename)
		{
			try
			{
				// FileMode.Create truncates an existing file. If writing fails, the stored
				// filename stays as it was.
				using (var stream = new FileStream(filename, FileMode.Create))
				{
					var writer = new BinaryWriter(stream);
					var count = glyphs.Count;
					writer.Write(count);
					for (int i = 0; i < count; ++i)
					{
						glyphs[i].WriteToStream(writer);
					}
					stream.Flush();
				}
				this.filename = filename;
			}
			catch
			{
				MessageBox.Show("Cannot save embedded font to file!", "Embedded font editor", MessageBoxButton.OK, MessageBoxImage.Hand);
			}
		}


		void DoNewDefault()
		{
			var window = new NewDefaultWindow();
			var result = window.ShowDialog();
			// Only a confirmed dialog (true, not false or null) replaces the font. The dialog's
			// view model carries the chosen size, offsets and advance.
			if (result == true)
			{
				var newModel = window.ViewModel;
				InitGlyphs(newModel.Width, newModel.Height, newModel.OffsetX, newModel.OffsetY, newModel.Delta);
				this.filename = null;
			}
		}


		void DoNewFromFont()
		{
			var window = new NewFromFontWindow();
			var result = window.ShowDialog();
			if (result == true)
			{
				var source = window.ViewModel.Font;
				// Generated glyphs are copied into the existing collection, so bindings keep the
				// same instance and receive its Add notifications.
				var newGlyphs = FontProcessor.GenerateModels(source);
				glyphs.Clear();
				for (int i = 0; i < newGlyphs.Count; ++i)
				{
					glyphs.Add(newGlyphs[i]);
				}
				this.filename = null;
			}
		}


		void DoOpen()
		{
			var dialog = new OpenFileDialog();
			dialog.Filter = "Embedded Font Files (*.eff)|*.eff";
			var result = dialog.ShowDialog();
			if (result == true)
			{
				OpenFont(dialog.FileName);
			}
		}


		void DoSave()
		{
			// A known filename saves in place; otherwise the user picks one through Save As.
			if (filename != null)
			{
				SaveFont(filename);
				return;
			}
			DoSaveAs();
		}


		void DoSaveAs()
		{
			var dialog = new SaveFileDialog();
			dialog.Filter = "Embedded Font Files (*.eff)|*.eff";
			var result = dialog.ShowDialog();
			if (result == true)
			{
				SaveFont(dialog.FileName);
			}
		}


		void DoExportIli9341()
		{
			var dialog = new SaveFileDialog();
			dialog.Filter = "Filename for .h and .cpp|*.*";
			var result = dialog.ShowDialog();
			if (result == true)
			{
				exportService.Export(this.glyphs, dialog.FileName, ExportFormat.ILI9341_t3);
			}
		}


		void DoExportPythonPil()
		{
			var dialog = new SaveFileDialog();
			dialog.Filter = "Python script (*.py)|*.py";
			var result = dialog.ShowDialog();
			if (result == true)
			{
				exportService.Export(this.glyphs, dialog.FileName, ExportFormat.PythonPil);
			}
		}


		void DoExportPythonPilWithClasses()
		{
			var dialog = new SaveFileDialog();
			dialog.Filter = "Python script (*.py)|*.py";
			var result = dialog.ShowDialog();
			if (result == true)
			{
				exportService.Export(this.glyphs, dialog.FileName, ExportFormat.PythonPilWithClasses);
			}
		}


		/// <summary>
		/// Returns true when no pixel in the column equals 1, and throws for a column outside
		/// 0..Width-1. Data is indexed [x, y].
		/// </summary>
		bool ColumnEmpty(GlyphModel glyph, int column)
		{
			if (column < 0 || column >= glyph.Width) throw new ArgumentOutOfRangeException(nameof(column));

			for (int j = 0; j < glyph.Height; ++j)
			{
				if (glyph.Data[column, j] == 1)
				{
					return false;
				}
			}
			return true;
		}


		/// <summary>
		/// Row counterpart of ColumnEmpty, scanning x across one row.
		/// </summary>
		bool RowEmpty(GlyphModel glyph, int row)
		{
			if (row < 0 || row >= glyph.Height) throw new ArgumentOutOfRangeException(nameof(row));

			for (int i = 0; i < glyph.Width; ++i)
			{
				if (glyph.Data[i, row] == 1)
				{
					return false;
				}
			}
			return true;
		}


		/// <summary>
		/// Crops a glyph to the bounding box of its set pixels and adds the cropped margins to its
		/// offsets, so the ink keeps its drawn position. Each edge scan stops one short of the
		/// opposite edge, which keeps every index in range.
		/// </summary>
		void OptimizeGlyph(GlyphModel glyph)
		{
			// Left column
			int leftMost = 0;
			while (leftMost < (glyph.Width - 1) && ColumnEmpty(glyph, leftMost))
			{
				++leftMost;
			}
			// Right column
			var rightMost = (int)glyph.Width - 1;
			while (rightMost > 0 && ColumnEmpty(glyph, rightMost))
			{
				--rightMost;
			}
			// Top row
			var topMost = 0;
			while (topMost < (glyph.Height - 1) && RowEmpty(glyph, topMost))
			{
				++topMost;
			}
			// Bottom row
			var bottomMost = (int)glyph.Height - 1;
			while (bottomMost > 0 && RowEmpty(glyph, bottomMost))
			{
				--bottomMost;
			}
			// Crossed bounds mean no pixel is set. For example, a 5-wide empty glyph gives
			// leftMost 4 and rightMost 0. It collapses to 1x1, keeps the horizontal shift and
			// zeroes OffsetY.
			if (bottomMost < topMost || rightMost < leftMost)
			{
				var newOffsetX = glyph.OffsetX + leftMost;
				glyph.Width = 1;
				glyph.Height = 1;
				glyph.OffsetX = newOffsetX;
				glyph.OffsetY = 0;
				glyph.NotifyChanged();
				return;
			}

			// Shrink
			for (int x = 0; x < (rightMost - leftMost + 1); ++x)
			{
				// Copying in ascending order works in place because every source index is at or
				// past its destination, so no cell is read after it has been overwritten.
				for (int y = 0; y < (bottomMost - topMost + 1); ++y)
				{
					glyph.Data[x, y] = glyph.Data[x + leftMost, y + topMost];
				}
			}
			// Example: ink in columns 1..3 of a 5-wide glyph gives Width 3 and raises OffsetX by
			// 1.
			glyph.Width = (uint)(rightMost - leftMost + 1);
			glyph.Height = (uint)(bottomMost - topMost + 1);
			glyph.OffsetX += leftMost;
			glyph.OffsetY += topMost;
			glyph.NotifyChanged();
		}


		void DoOptimizeThis()
		{
			if (this.CurrentGlyph == null) return;

			OptimizeGlyph(CurrentGlyph);
		}


		void DoOptimizeAll()
		{
			// Every glyph is cropped, and empty ones collapse to 1x1.
			foreach (var glyph in this.Glyphs)
			{
				OptimizeGlyph(glyph);
			}
		}


		void DoPreview()
		{
			// An empty PreviewString previews the whole font, and otherwise only the glyphs its
			// characters select.
			var window = new PreviewWindow(this.glyphs, PreviewString);
			window.ShowDialog();
		}


		/// <summary>
		/// The argument is the command's string parameter parsed to int. 0 and 1 raise or lower
		/// every OffsetX by one, 2 and 3 every OffsetY, and any other value changes nothing.
		/// </summary>
		void DoMoveAllOrigins(int param)
		{
			for (int i = 0; i < glyphs.Count; ++i)
			{
				switch (param)
				{
					case 0: ++glyphs[i].OffsetX; break;
					case 1: --glyphs[i].OffsetX; break;
					case 2: ++glyphs[i].OffsetY; break;
					case 3: --glyphs[i].OffsetY; break;
					default: break;
				}
			}
		}


		/// <summary>
		/// Variant 0 sets OffsetX to minus the first inked column, so that column lands at the pen
		/// position; any other value does the same with rows and OffsetY. Example: first ink in
		/// column 2 gives OffsetX -2.
		/// </summary>
		void DoAlignOrigin(int variant)
		{
			if (this.CurrentGlyph == null) return;

			if (variant == 0)
			{
				// Left X align
				int leftMost = 0;
				while (leftMost < (CurrentGlyph.Width - 1) && ColumnEmpty(CurrentGlyph, leftMost))
				{
					++leftMost;
				}
				CurrentGlyph.OffsetX = -leftMost;
			}
			else
			{
				// Top Y align
				int topMost = 0;
				while (topMost < (CurrentGlyph.Height - 1) && RowEmpty(CurrentGlyph, topMost))
				{
					++topMost;
				}
				CurrentGlyph.OffsetY = -topMost;
			}
		}


		/// <summary>
		/// 0 narrows every advance by one and 1 widens it. The check keeps the unsigned Delta from
		/// wrapping below zero.
		/// </summary>
		void DoMoveAllDeltas(int param)
		{
			for (int i = 0; i < glyphs.Count; ++i)
			{
				switch (param)
				{
					case 0: if (glyphs[i].Delta > 0) --glyphs[i].Delta; break;
					case 1: ++glyphs[i].Delta; break;
					default: break;
				}
			}
		}


		/// <summary>
		/// Copies the metrics, then the pixels over the bounds of the target's Data array, reading
		/// the same indices from the source.
		/// </summary>
		void DoCopyFrom()
		{
			if (this.CopySource != null && this.CurrentGlyph != null)
			{
				this.CurrentGlyph.Delta = this.CopySource.Delta;
				this.CurrentGlyph.OffsetX = this.CopySource.OffsetX;
				this.CurrentGlyph.OffsetY = this.CopySource.OffsetY;
				this.CurrentGlyph.Width = this.CopySource.Width;
				this.CurrentGlyph.Height = this.CopySource.Height;
				for (int y = 0; y < this.CurrentGlyph.Data.GetLength(1); ++y)
				{
					for (int x = 0; x < this.CurrentGlyph.Data.GetLength(0); ++x)
					{
						this.CurrentGlyph.Data[x, y] = this.CopySource.Data[x, y];
					}
				}
				this.CurrentGlyph.NotifyChanged();
			}
		}


		/// <summary>
		/// Shifts pixels one cell within the whole Data array: 0 left, 1 right, 2 up, 3 down. The
		/// loop direction follows the move, so each cell is read before it is overwritten; the edge
		/// row or column being moved away from keeps its old values.
		/// </summary>
		void DoShift(int param)
		{
			if (this.CurrentGlyph == null) return;

			switch (param)
			{
				case 0:
				{
					// left
					for (int y = 0; y < this.CurrentGlyph.Data.GetLength(1); ++y)
					{
						for (int x = 0; x < this.CurrentGlyph.Data.GetLength(0) - 1; ++x)
						{
							this.CurrentGlyph.Data[x, y] = this.CurrentGlyph.Data[x + 1, y];
						}
					}
					break;
				}

				case 1:
				{
					// right
					for (int y = 0; y < this.CurrentGlyph.Data.GetLength(1); ++y)
					{
						for (int x = this.CurrentGlyph.Data.GetLength(0) - 1; x > 0; --x)
						{
							this.CurrentGlyph.Data[x, y] = this.CurrentGlyph.Data[x - 1, y];
						}
					}
					break;
				}

				case 2:
				{
					// up
					for (int y = 0; y < this.CurrentGlyph.Data.GetLength(1) - 1; ++y)
					{
						for (int x = 0; x < this.CurrentGlyph.Data.GetLength(0); ++x)
						{
							this.CurrentGlyph.Data[x, y] = this.CurrentGlyph.Data[x, y + 1];
						}
					}
					break;
				}

				case 3:
				{
					// down
					for (int y = this.CurrentGlyph.Data.GetLength(1) - 1; y > 0; --y)
					{
						for (int x = 0; x < this.CurrentGlyph.Data.GetLength(0); ++x)
						{
							this.CurrentGlyph.Data[x, y] = this.CurrentGlyph.Data[x, y - 1];
						}
					}
					break;
				}
			}
			this.CurrentGlyph.NotifyChanged();
		}


		void DoImport()
		{
			if (this.CurrentGlyph == null) return;

			var dialog = new OpenFileDialog();
			dialog.Filter = "Bitmaps (*.bmp, *.png)|*.bmp;*.png";
			var result = dialog.ShowDialog();
			if (result == true)
			{
				try
				{
					var image = new Bitmap(dialog.FileName);
					this.CurrentGlyph.Width = (uint)image.Width;
					this.CurrentGlyph.Height = (uint)image.Height;
					for (int x = 0; x < image.Width; ++x)
					{
						for (int y = 0; y < image.Height; ++y)
						{
							var c = image.GetPixel(x, y);
							// Average brightness above 128 becomes background (0) and anything
							// darker becomes ink (1). For example, white at 255 gives 0 and grey
							// at 128 gives 1.
							var val = (c.R + c.G + c.B) / 3;
							this.CurrentGlyph.Data[x, y] = val > 128 ? (byte)0 : (byte)1;
						}
					}
					this.CurrentGlyph.NotifyChanged();
				}
				catch
				{
					MessageBox.Show(
						"Cannot import image!",
						"Embedded Font Editor",
						MessageBoxButton.OK,
						MessageBoxImage.Asterisk
					);
				}
			}
		}


		protected void OnPropertyChanged(string name)
		{
			this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
		}


		/// <summary>
		/// Glyphs exist before any command can run. The parameterised commands parse their argument
		/// as a string, so a non-numeric argument throws.
		/// </summary>
		public MainWindowViewModel(ExportService exportService)
		{
			InitGlyphs();
			
			NewDefaultCommand = new SimpleCommand(obj => DoNewDefault());
			NewFromFontCommand = new SimpleCommand(obj => DoNewFromFont());
			OpenCommand = new SimpleCommand(obj => DoOpen());
			SaveCommand = new SimpleCommand(obj => DoSave());
			SaveAsCommand = new SimpleCommand(obj => DoSaveAs());

			ExportIli9341Command = new SimpleCommand(obj => DoExportIli9341());
			ExportPythonPilCommand = new SimpleCommand(obj => DoExportPythonPil());
			ExportPythonPilWithClassesCommand = new SimpleCommand(obj => DoExportPythonPilWithClasses());

			OptimizeThisCommand = new SimpleCommand(obj => DoOptimizeThis());
			OptimizeAllCommand = new SimpleCommand(obj => DoOptimizeAll());
			PreviewCommand = new SimpleCommand(obj => DoPreview());
			MoveAllOriginsCommand = new SimpleCommand(obj => DoMoveAllOrigins(int.Parse((string)obj)));
			AlignOriginCommand = new SimpleCommand(obj => DoAlignOrigin(int.Parse((string)obj)));
			MoveAllDeltasCommand = new SimpleCommand(obj => DoMoveAllDeltas(int.Parse((string)obj)));
			ShiftCommand = new SimpleCommand(obj => DoShift(int.Parse((string)obj)));
			CopyFromCommand = new SimpleCommand(obj => DoCopyFrom());
			ImportCommand = new SimpleCommand(obj => DoImport());

			this.exportService = exportService;
		}


		/// <summary>
		/// Exposes the current collection instance. Change notification is raised only when
		/// InitGlyphs replaces it.
		/// </summary>
		public ObservableCollection<GlyphModel> Glyphs => this.glyphs;
		public GlyphModel CurrentGlyph { get; set; }

		public GlyphModel CopySource { get; set; }

		public string PreviewString { get; set; }

		public ICommand NewDefaultCommand { get; }
		public ICommand NewFromFontCommand { get; }
		public ICommand OpenCommand { get; }
		public ICommand SaveCommand { get; }
		public ICommand SaveAsCommand { get; }

		public ICommand ExportIli9341Command { get; }
		public ICommand ExportPythonPilCommand { get; }
		public ICommand ExportPythonPilWithClassesCommand { get; }

		public ICommand OptimizeThisCommand { get; }
		public ICommand OptimizeAllCommand { get; }
		public ICommand PreviewCommand { get; }
		public ICommand MoveAllOriginsCommand { get; }
		public ICommand AlignOriginCommand { get; }
		public ICommand MoveAllDeltasCommand { get; }
		public ICommand CopyFromCommand { get; }
		public ICommand ShiftCommand { get; }
		public ICommand ImportCommand { get; }

		public event PropertyChangedEventHandler PropertyChanged;
	}
}
