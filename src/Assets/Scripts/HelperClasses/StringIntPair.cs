/*
 * A serializable name and integer pair that appears as one unit in the inspector.
 */
using System;
using UnityEngine;

namespace Assets.Scripts.HelperClasses
{
    [Serializable]
    public class StringIntPair
    {
        public string Name;
        public int Value;

        public StringIntPair(string name, int value)
        {
            Name = name;
            Value = value;
        }
    }
}
