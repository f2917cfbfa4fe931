/*
 * IsPrefabAsset returns false for every input without looking at the object.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Assets.Scripts.HelperClasses
{
    public class PrefabHelper 
    {
        public static bool IsPrefabAsset(GameObject obj)
        {
            return false;
        }
    }
}
