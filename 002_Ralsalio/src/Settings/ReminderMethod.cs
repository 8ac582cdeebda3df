namespace Ralsalio.Settings
{
    /// <summary>
    /// How the Agent tells the user of due reminders: by showing its Tasks window or by a tray balloon.
    /// </summary>
    public enum ReminderMethod
    {
        Window,
        BalloonTip
    }
}
