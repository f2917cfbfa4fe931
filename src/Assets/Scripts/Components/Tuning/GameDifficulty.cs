/*
 * Difficulty bit flags, so one mask can hold several difficulties; None is the empty mask.
 */
using System;

namespace Assets.Scripts.Components.Tuning
{
    [Flags]
    public enum GameDifficulty
    {
        None = 0,
        Easy = 1 << 0,
        Normal = 1 << 1,
        Hard = 1 << 2
    }
}
