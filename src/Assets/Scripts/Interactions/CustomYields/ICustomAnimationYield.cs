namespace Assets.Scripts.Interactions.CustomYields
{
    using System.Collections;

    // All custom yields that will wait for an animation to complete should implement this.
    // Right now only used for IAnimationApi interface methods that we may expand to include
    // a call back for the IGameActor interface.
    public interface ICustomAnimationYield : IEnumerator
    {
        bool IsStillWaiting { get; }
        void CleanUp();
    }
}
