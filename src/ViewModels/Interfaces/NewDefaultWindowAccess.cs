/*
 * Interface with one member, CloseDialog, letting a caller close a dialog with an ok flag.
 */
namespace EmbeddedFontEditor.ViewModels.Interfaces
{
    public interface INewDefaultWindowAccess
    {
        void CloseDialog(bool ok);
    }
}
