/*
 * Looping animation states: None is 0 and the rest run consecutively from 10000 to 10015, above
 * every OneShotAnimState value, which stop at 6002.
 */
namespace Assets.Scripts.Animation
{
    public enum LoopingAnimState
    {
        None = 0,
        CollapseOnGround = 10000,
        Forage = 10001,
        GroomSelf = 10002,
        Eat = 10003,
        SleepOnGround = 10004,
        Stunned = 10005,
        DryingOff = 10006,
        ConstructBuilding = 10007,
        TendPlants = 10008,
        WaterPlants = 10009,
        Cry = 10010,
        Hammer = 10011,
        Running = 10012,
        TendGrowingPlantsFirstHalf = 10013,
        TendGrowingPlantsSecondHalf = 10014,
        TendGrownPlants = 10015
    }
}
