namespace Ralsalio.Card
{
    /// <summary>
    /// Internal gives only the stub object; the other formats give the commented stub file.
    /// </summary>
    public enum StubFormat
    {
        Internal = 0,
        Public = 1,
        Embed = 2
    }
}
