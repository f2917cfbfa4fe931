// Stand-in for the AI Navigation package's own namespace: the game only names it in a using directive.
namespace Unity.AI.Navigation
{
    internal static class NamespacePlaceholder
    {
    }
}
