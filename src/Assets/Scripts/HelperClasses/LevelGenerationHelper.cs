/*
 * Stores level spawn settings and, while the object is selected in the editor, draws a wire sphere
 * of MaxSpawnRadius around Center, or around this object if Center is unset.
 */
namespace Assets.Scripts.HelperClasses
{
    using Assets.Scripts.Components;
    using UnityEngine;

    public class LevelGenerationHelper : MonoBehaviour
    {
        public LootDropsTable SpawnTable;
        public Transform Center;

        public int NumToSpawn = 100;
        public int MaxSpawnRadius = 250;

        private void OnDrawGizmosSelected()
        {
            Gizmos.DrawWireSphere(Center != null ? Center.position : transform.position, MaxSpawnRadius);
        }
    }
}
