// Stand-in for FoW.FogOfWarUnit (FoW fog-of-war asset): while enabled on an active object, clears the fog of its team's FogOfWar within its radius.
using System.Collections.Generic;
using UnityEngine;

namespace FoW
{
    public class FogOfWarUnit : MonoBehaviour
    {
        internal static readonly List<FogOfWarUnit> sUnits = new List<FogOfWarUnit>();

        public int team = 0;
        // World units around the object's position (on the XZ plane) that this unit sees.
        public float radius = 10f;

        private void Awake()
        {
            if (!sUnits.Contains(this))
            {
                sUnits.Add(this);
            }
        }

        private void OnDestroy()
        {
            sUnits.Remove(this);
        }
    }
}
