/*
 * A serializable pairing of a posture type with the stipulation attached to it.
 */
using System;
using Assets.Scripts.Components.Postures;

namespace Assets.Scripts.Components.Interactions
{
    [Serializable]
    public class AllowedPosture
    {
        public PostureType  PostureType;
        public PostureStipulation Stipulation;
    }
}
