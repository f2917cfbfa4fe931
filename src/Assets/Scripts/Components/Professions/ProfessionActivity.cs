/*
 * Profession activity bit flags that can be combined with |. Numbering starts at 1 << 1 (2) and
 * skips 1 << 5 (32), so neither 1 nor 32 names an activity.
 */
using System;

namespace Assets.Scripts.Components.Professions
{
    [Flags]
    public enum ProfessionActivity
    {
        None = 0,
        StockGatherables = 1 << 1,
        ChopTrees = 1 << 2,
        Mine = 1 << 3,
        Build = 1 << 4,
        TendFarm = 1 << 6,
        Fight = 1 << 7,
        SimpleHarvesting = 1 << 8,
        MilitaryBuild = 1 << 9,
        TendLivestock = 1 << 10,
        Heal = 1 << 11,
        Steal = 1 << 12,
        Abduct = 1 << 13,
        Seige = 1 << 14,
        Smith = 1 << 15,
        Cook = 1 << 16
    }
}
