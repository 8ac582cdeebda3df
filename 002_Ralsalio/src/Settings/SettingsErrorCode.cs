namespace Ralsalio.Settings
{
    /// <summary>
    /// Result of loading or saving the user settings.
    /// </summary>
    public enum SettingsErrorCode
    {
        Success,
        DatabaseError
    }
}
