namespace Microsoft.Shell
{
    /// <summary>
    /// Windows messages (Win32 WM_* values) as passed to NativeMethods.MessageHandler.
    /// </summary>
    public enum WM
    {
        NULL = 0x0000,
        CLOSE = 0x0010,
        COPYDATA = 0x004A
    }
}
