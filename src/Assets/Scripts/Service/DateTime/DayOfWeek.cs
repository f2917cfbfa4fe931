/*
 * Days numbered from SUNDAY at 0 to SATURDAY at 6, the same order as System.DayOfWeek.
 */
namespace Assets.Scripts.Service.DateTime
{
    public enum DayOfWeek
    {
        SUNDAY,
        MONDAY,
        TUESDAY,
        WEDNESDAY,
        THURSDAY,
        FRIDAY,
        SATURDAY
    }
}
