/*
 * Plain serializable holders that let inspector-edited assets pair a profession, trait, catalog
 * entry, prefab or buff with a number, plus one record of a catalog entry with a position and
 * rotation. None of them has behaviour beyond CatalogDataIntPair's constructors. Levels, for
 * example, list their starting inventory as CatalogDataIntPair entries.
 */
using System;
using Assets.Scripts.Components.Catalog;

namespace Assets.Scripts.Components.Interactions
{
    [Serializable]
    public class ProfessionFloatPair
    {
        public Assets.Scripts.Components.Professions.ProfessionType Profession;
        public float Value;
    }

    [Serializable]
    public class TraitFloatPair
    {
        public Assets.Scripts.Components.Trait.TraitType Trait;
        public float Value;
    }

    [Serializable]
    public class ProfessionIntPair
    {
        public Assets.Scripts.Components.Professions.ProfessionType Profession;
        public int Value;
    }

    [Serializable]
    public class CatalogDataIntPair
    {
        public CatalogInfo CatalogInfo;
        public int Value = 0;

        public CatalogDataIntPair()
        {}
        /// <summary>
        /// Fills both fields in one step for code that builds pairs at runtime; the empty
        /// constructor above leaves CatalogInfo null and Value at 0.
        /// </summary>
        public CatalogDataIntPair(CatalogInfo info, int value)
        {
            CatalogInfo = info;
            Value = value;
        }
    }

    [Serializable]
    public class CatalogTranformData
    {
        public CatalogInfo CatalogInfo;
        public UnityEngine.Vector3 Position;
        public UnityEngine.Vector3 Rotation;
    }

    [Serializable]
    public class PrefabIntPair
    {
        public UnityEngine.GameObject Prefab;
        public int Value;
    }
    
    [Serializable]
    public class BuffIntPair
    {
        public Assets.Scripts.Components.Buff.BuffAssetDefinition Buff;
        public int Value;
    }
}
