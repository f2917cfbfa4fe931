/*
 * Game mode bit flags with no zero member, so a default value of 0 names no mode.
 */
using System;

namespace Assets.Scripts.Components.Tuning
{
    [Flags]
    public enum GameMode
    {
        Campaign = 1 << 0,
        Sandbox = 1 << 1,
        Test = 1 << 2,
    }
}
