namespace Assets.Scripts.Components.Postures
{
    public enum PostureType
    {
        // DO NOT MOVE ANY OF THE POSTURES.

        // Starter postures
        NONE = 0,                       //0
        STANDING = 1,                   //1
        CARRYING_OBJECT = 2,            //2

        // Utility postures
        LYING_IN_BED = 3,               //3
        SITTING_IN_CHAIR = 4,           //4

        // Idle, not autonomous postures
        DYING_ON_GROUND = 5,            //5
        SITTING_ON_GROUND = 6,          //6

        // Combat postures
        IN_COMBAT = 7,                  //7
        STALKING = 8,                   //8

        // Social postures
        SOCIALIZING = 9,                //9

        // Still use, but are deprecated. Use LYING_IN_BED and SITTING_IN_CHAIR.
        LYING_IN_TENT = 10,              //10
        FLYING = 11,                  //11
        RUNNING_ON_TREADMILL = 12,      //12
    }
}
