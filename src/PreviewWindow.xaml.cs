/*
 * Window with no logic of its own; its DataContext is a PreviewWindowViewModel built from the
 * given glyph list and preview string.
 */
using EmbeddedFontEditor.Models;
using EmbeddedFontEditor.ViewModels;
using System.Collections.Generic;
using System.Windows;

namespace EmbeddedFontEditor
{
    public partial class PreviewWindow : Window
    {
        public PreviewWindow(IList<GlyphModel> glyphs, string previewString)
        {
            this.InitializeComponent();
            this.DataContext = new PreviewWindowViewModel(glyphs, previewString);
        }
    }
}
