using System.Collections.Generic;

namespace Assets.Scripts.HelperClasses
{
    public static class ListExtensions
    {
        // Fisher-Yates shuffle in place, using Unity's random so seeded runs repeat.
        public static void Shuffle<T>(this List<T> list)
        {
            for (int i = list.Count - 1; i > 0; i--)
            {
                int j = UnityEngine.Random.Range(0, i + 1);
                T swap = list[i];
                list[i] = list[j];
                list[j] = swap;
            }
        }
    }
}
