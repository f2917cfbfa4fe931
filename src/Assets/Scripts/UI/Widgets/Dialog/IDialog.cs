/*
 * Dialog contract: show, close, and report which DialogManager layer it belongs to.
 */
namespace Assets.Scripts.UI.Widgets.Dialog
{
    public interface IDialog
    {
        void Show();
        void Close();

        DialogManager.Layer Layer { get; }
    }
}
