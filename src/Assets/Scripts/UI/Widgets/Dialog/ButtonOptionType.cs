namespace Assets.Scripts.UI.Widgets.Dialog
{
    /// <summary>
    /// Every button in a dialog will be one of these options
    /// </summary>
    public enum ButtonOptionType
    {
        /// <summary>
        /// A button used for closing the dialog
        /// </summary>
        CLOSE = 0,

        /// <summary>
        /// A button used to accept something
        /// </summary>
        ACCEPT = 1,

        /// <summary>
        /// A button used to cancel something
        /// </summary>
        CANCEL = 2,
        SAVE = 9,
        DELETE = 10
    }
}
