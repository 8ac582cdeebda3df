/*
 * Tracks an integer zoom level between Min and Max, inclusive, and scales OriginalSize in a
 * straight line from DefaultZoom by Step per level. DefaultValue is used only by AtDefault.
 */
using System.Windows;

namespace Ralsalio.Controls;

public class Zoom {

    public int Value { get; set; }
    public int Min { get; set; }
    public int DefaultValue { get; set; }
    public int DefaultZoom { get; set; }
    public int Max { get; set; }
    public double Step { get; set; }
    public Size OriginalSize { get; set; }

    public bool AtMin {
        get {
            return Value == Min;
        }
    }

    public bool AtMax {
        get {
            return Value == Max;
        }
    }

    public bool AtDefault {
        get {
            return Value == DefaultValue;
        }
    }

    public bool Valid(int NewZoom) {
        return NewZoom >= Min && NewZoom <= Max;
    }

    public Size Scale(int NewZoom) {

        Size OutputSize = OriginalSize;

        OutputSize = new Size(OriginalSize.Width, OriginalSize.Height);

        // An out-of-range zoom leaves Value unchanged and returns OriginalSize.
        if (Valid(NewZoom)) {
            Value = NewZoom;
            // For a height of 100 with DefaultZoom 10, Step 0.1 and NewZoom 12, the result is 100
            // + 100 × (2 × 0.1) = 120.
            OutputSize.Height = OriginalSize.Height + (double)OriginalSize.Height * ((Value - DefaultZoom) * Step);
            OutputSize.Width = OriginalSize.Width + (double)OriginalSize.Width * ((Value - DefaultZoom) * Step);
            return OutputSize;
        } else {
            return OriginalSize;
        }
    }

};
