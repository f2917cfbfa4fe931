/*
 * Lowers one of Character1's motives by InitialChangeToMotive at run start, records the resulting
 * value, and passes once the motive has risen more than ChangeToDetect above it.
 */
using Assets.Scripts.Components;
using Assets.Scripts.Components.Motives;
using UnityEngine;

namespace Assets.Scripts.AutoTest.Tests
{
  public class SolvedMotiveTest : BaseTest
  {
    public Motive MotiveToSolve;
    public int InitialChangeToMotive = -24;
    public int ChangeToDetect = 5;
    private GameObject mCharacter;
    private float mStartingMotiveValue;

    public override void OnUpdate()
    {
      // With a recorded start of 56 and ChangeToDetect 5, a value of 61 still waits and 61.5
      // passes.
      if ((double) this.mCharacter.GetComponent<MotiveComponent>().GetMotiveData(this.MotiveToSolve).Value <= (double) this.mStartingMotiveValue + (double) this.ChangeToDetect)
        return;
      this.SetSuccess(true, (string) null);
    }

    public override void OnRunStart()
    {
      this.mCharacter = this.mSpawnedObjects["Character1"];
      MotiveIntensityPair motiveData = this.mCharacter.GetComponent<MotiveComponent>().GetMotiveData(this.MotiveToSolve);
      motiveData.ChangeValue((float) this.InitialChangeToMotive);
      this.mStartingMotiveValue = motiveData.Value;
    }
  }
}
