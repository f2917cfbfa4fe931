/*
 * Holds a float hit-point value that stays at the -1 sentinel until Start or the first
 * ChangeDurability seeds it from DurabilityPoints; a restored value above -1 is kept as is.
 */
using UnityEngine;
using Assets.Scripts.HelperClasses;
using Assets.Scripts.Service;
using Assets.Scripts.Service.Persistence;
using Assets.Scripts.Service.Events;
using Assets.Scripts.Components.Trait;
using Assets.Scripts.Components.HistoryTracker;

/// <summary>
/// Add this component to the GameObject to provide it a set of hit points.
/// </summary>
[DisallowMultipleComponent]
public class DurabilityComponent : MonoBehaviour, IPersistable
{
    public const int kUninitialized = -1;

    [SerializeField]
    [PersistedField]
	[ReadOnly]
    private float mFloatDurability = kUninitialized;
	public int DurabilityPoints = 1;

    public float Durability
    {
        get { return mFloatDurability; }
    }

    private void Start ()
    {
        if (mFloatDurability <= kUninitialized)
        {
            mFloatDurability = DurabilityPoints;
        }
    }

    /// <summary>
    /// Seeds the value first so an early change applies to DurabilityPoints rather than to -1: with
    /// 1 point, a change of -0.5 gives 0.5.
    /// </summary>
    public void ChangeDurability(float change)
    {
        if (mFloatDurability <= kUninitialized)
        {
            mFloatDurability = DurabilityPoints;
        }

        mFloatDurability += change;
    }
}
