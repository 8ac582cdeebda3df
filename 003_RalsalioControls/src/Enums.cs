/*
 * Declares plain enumerations with explicit values counting up from zero, for info bar status,
 * mouse handling, search timing, task actions and zoom modes.
 */
namespace Ralsalio.Controls
{
    public enum InfoBarStatus
    {
        Info = 0,
        Warning = 1,
        Error = 2,
        Preview = 3,
        Success = 4
    }

    public enum MouseHandlingMode
    {
        None = 0,
        Panning = 1,
        Zooming = 2,
        DragZooming = 3,
        Click = 4
    }

    public enum SearchMode
    {
        Instant = 0,
        Delayed = 1
    }

    public enum TaskAction
    {
        Save = 0,
        SaveAndClose = 1,
        Delete = 2,
        Cancel = 3
    }

    /// <summary>
    /// IZoomable exposes this as its ZoomMode property.
    /// </summary>
    public enum ZoomMode
    {
        Fit = 0,
        Actual = 1,
        Custom = 2
    }
}
