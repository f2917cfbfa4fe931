namespace Assets.Scripts.Service.Persistence
{
    // Marks a component whose [PersistedField] fields PersistenceService saves and restores with its GameObject.
    public interface IPersistable
    {
    }
}
