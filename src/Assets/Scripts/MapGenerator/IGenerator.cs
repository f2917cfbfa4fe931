namespace Assets.Scripts.MapGenerator
{
    /// <summary>
    /// A generator produces something.
    /// </summary>
    public interface IGenerator
    {
        /// <summary>
        /// Actually perform generation, setting any needed internal state.
        /// </summary>
        void Generate();

        /// <summary>
        /// Clear internal state.
        /// </summary>
        void Clear();
    }
}
