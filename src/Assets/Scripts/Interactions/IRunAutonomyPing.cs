/*
 * Contract that answers whether an autonomy ping should run.
 */
namespace Assets.Scripts.Interactions
{
    public interface IRunAutonomyPing
    {
        bool ShouldRunAutonomyPing();
    }
}
