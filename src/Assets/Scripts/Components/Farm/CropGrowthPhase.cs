/*
 * Serialized settings for one crop growth stage: its model, its hours until the next stage and its
 * repeat count.
 */
using System;
using UnityEngine;
namespace Assets.Scripts.Components.Farm
{
	[Serializable]
	public class CropGrowthPhase
	{
		public string PhaseName;
		public GrowthPhaseType PhaseType;
		public GameObject Model;
		public float HoursTillNextPhase = 2;
		public int NumRepeats = 1;
	}
}
