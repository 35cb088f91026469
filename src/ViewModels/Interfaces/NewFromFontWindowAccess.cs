/*
 * Same single CloseDialog(bool ok) contract as the default-window interface, declared as a
 * separate type.
 */
namespace EmbeddedFontEditor.ViewModels.Interfaces
{
    public interface INewFromFontWindowAccess
    {
        void CloseDialog(bool ok);
    }
}
