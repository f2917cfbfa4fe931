namespace Assets.Scripts.Interactions
{
    public enum InteractionReserve
    {
        NONE,                               // Allows multiple simultaneous builds on the same object
        SINGLE,                             // Allows only one worker to perform this task at a time.
        MULTIPLE,                           // Uses the SlotsComponent to allow one worker per slot at a time.
        GENERIC                             // Type of Reservation that pushes the slot generic list. Not used in any current logic.
    }
}
