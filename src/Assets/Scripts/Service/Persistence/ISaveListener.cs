/*
 * Contract for objects notified through OnBeforeSave before a save.
 */
namespace Assets.Scripts.Service.Persistence
{
    public interface ISaveListener
    {
        void OnBeforeSave();
    }
}
