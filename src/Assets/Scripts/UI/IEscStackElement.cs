/*
 * Contract for UI elements that react to Escape, each returning a bool from OnEsc.
 */
namespace Assets.Scripts.UI
{
    public interface IEscStackElement
    {
        bool OnEsc();
    }
}
