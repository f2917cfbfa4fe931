namespace Assets.Scripts.Service.Persistence
{
    // The key under which PersistenceSurrogateSelector registers the surrogate for [PersistedClass] types.
    public interface IPersistedClass
    {
    }
}
