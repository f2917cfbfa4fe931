/*
 * Equipment slot bit flags; TWO_HANDED is 1|2 = 3 and FULL_BODY is 4|8 = 12.
 */
using System;

using UnityEngine;

namespace Assets.Scripts.Components
{
    [Flags]
    public enum EquipmentSlot
    {
        NONE = 0,
        MAIN_HAND = 1 << 0,
        OFF_HAND = 1 << 1,
        TWO_HANDED = MAIN_HAND | OFF_HAND,
        HEAD = 1 << 2,
        BODY = 1 << 3,
        ACCESSORY = 1 << 4,
        FULL_BODY = HEAD | BODY,
    }
}
