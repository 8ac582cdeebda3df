namespace Ralsalio.Card.Items
{
    /// <summary>
    /// Orientation of a card image; a number in card JSON (the image "type", 0 when absent), a name
    /// in the index (Landscape when empty).
    /// </summary>
    public enum Orientation
    {
        Landscape = 0,
        Portrait = 1,
        Unspecified = 2
    }
}
