namespace Ralsalio.Controls
{
    /// <summary>
    /// Defines a control that can be re-used when its DataContext changes.
    /// </summary>
    public interface IDynamicControl
    {
        /// <summary>
        /// Retrieves if the object is considered dirty
        /// </summary>
        bool Dirty { get; }

        /// <summary>
        /// Checks the control to see if it is ready to be re-used. The delegated call function can be used to return a value or object if the control is not ready.
        /// </summary>
        /// <returns>If true, the control is ready to be re-used. False if otherwise, and the control will be recreated.</returns>
        bool DynamicControlReady();

        /// <summary>
        /// Called when a control is not ready for re-use; Target is the input element the clean-up
        /// applies to.
        /// </summary>
        void DynamicControlCleanUp(System.Windows.IInputElement Target);

        /// <summary>
        /// On a control implementing IDynamicControl, performs the needed logic to prep the control for future re-use. 
        /// This method is called immediately before the control's DataContext is changed.
        /// </summary>
        /// <param name="Target"></param>
        void DynamicControlReset(System.Windows.DependencyObject Target);
    }

    /// <summary>
    /// Defines an element as reusable, when it is able to be tidied of any specific cache and variables.
    /// </summary>
    public interface IReusableTidy
    {
        /// <summary>
        /// Retrieves or sets the value used to determine whether the object can be considered a replacement for possibly unloaded items
        /// </summary>
        bool Replacement { get; set; }

        /// <summary>
        /// Performs the needed logic to ensure the control is considered clean.
        /// </summary>
        void Tidy();
    }

    /// <summary>
    /// Defines an element whose content can be zoomed.
    /// </summary>
    public interface IZoomable
    {
        /// <summary>
        /// Current zoom factor; implementations are expected to keep it between MinZoom and
        /// MaxZoom.
        /// </summary>
        double Zoom { get; set; }

        double MaxZoom { get; set; }

        double MinZoom { get; set; }

        /// <summary>
        /// Fit scales content to the available space, Actual shows it unscaled, Custom uses the
        /// Zoom value.
        /// </summary>
        ZoomMode ZoomMode { get; set; }

        /// <summary>
        /// False when the content cannot currently be fitted, so ZoomFit should not be offered.
        /// </summary>
        bool CanZoomFit { get; }

        /// <summary>
        /// Steps the zoom down, not below MinZoom.
        /// </summary>
        void DecreaseZoom();

        void IncreaseZoom();

        void ZoomFit();
    }
}
