/*
 * Age and species bit flags, one bit each from bit 0 to bit 8, plus group values that OR those
 * bits together.
 */
using System;

using UnityEngine;

namespace Assets.Scripts.Components.CharacterDescription
{
    [System.Flags]
    public enum AgeSpeciesFlags
    {
        None = 0,

        Adult_Cat = 1 << 0,
        Adult_Goblin = 1 << 1,
        Adult_Wolf = 1 << 2,
        Adult_Boar = 1 << 3,
        Adult_Cow = 1 << 4,
        Adult_Sheep = 1 << 5,
        Adult_Undead = 1 << 6,
        Adult_Bear = 1 << 7,
        Critter_Crow = 1 << 8,

        Adult_Humanoids = Adult_Cat | Adult_Goblin | Adult_Undead,
        Adult_EnemyQuadrapeds = Adult_Wolf | Adult_Boar | Adult_Bear,
        /// <summary>
        /// Includes Adult_EnemyQuadrapeds, so its value is 16+32+4+8+128 = 188.
        /// </summary>
        Adult_Quadrapeds = Adult_Cow | Adult_Sheep | Adult_EnemyQuadrapeds,
        Adult_Livestock = Adult_Cow | Adult_Sheep

    }
}
