/*
 * Raises the town's population limit by AdditionToPopulation while the component is enabled and
 * takes the same amount back when it is disabled. mAdded stops an enable or disable from applying
 * twice in a row.
 */
using Assets.Scripts.Service;
using UnityEngine;

namespace Assets.Scripts.Components.Inventory
{
    public class PopulationModifierComponent : MonoBehaviour
    {
        public int AdditionToPopulation = 1;
        bool mAdded;

        private void OnEnable()
        {
            if (!mAdded)
            {
                Services.Town.ModifyPopulationLimit(AdditionToPopulation);
                mAdded = true;
            }
        }

        private void OnDisable()
        {
            if(mAdded)
            {
                mAdded = false;
                Services.Town.ModifyPopulationLimit(-AdditionToPopulation);
            }
        }
    }
}
