/*
 * Contract for objects notified through OnLevelLoaded when a level has loaded.
 */
namespace Assets.Scripts.Service.Persistence
{
    public interface ILevelLoadedListener
    {
        void OnLevelLoaded();
    }
}
