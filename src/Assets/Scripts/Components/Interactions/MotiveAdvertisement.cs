/*
 * Serializable data pairs that tie a motive to numbers: an advertisement carries both an
 * advertised and a granted value, while MotiveFloatPair holds a single value.
 */
using System;
using Assets.Scripts.Components.Motives;
using Assets.Scripts.Components.Trait;
using Assets.Scripts.HelperClasses;
using UnityEngine;

namespace Assets.Scripts.Components.Interactions
{
    [Serializable]
    public class MotiveAdvertisement
    {
        public Motive Motive;
        public float AdvertisedValue;
        public float GrantedValue;
    }

    [Serializable]
    public class MotiveFloatPair
    {
        public Motive Motive;
        public float Value;
    }
}
