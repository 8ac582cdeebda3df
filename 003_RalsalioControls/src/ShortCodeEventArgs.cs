/*
 * Carries a single short code, assigned only through the constructor.
 */
namespace Ralsalio.Controls
{
    public class ShortCodeEventArgs
    {
        public string ShortCode { get; private set; }

        public ShortCodeEventArgs( string ShortCode )
        {
            this.ShortCode = ShortCode;
        }
    }
}
