/*
 * Converts between stored integer codes and ImageQuality values: 0 means XS, 2 means M, and 1 or
 * any other number means L.
 */
namespace Ralsalio
{
    public static class ImageQualityExtensions
    {
        public static Web.ImageQuality ToImageQuality(this int value)
        {
            switch (value)
            {
                case 0:
                    return Web.ImageQuality.XS;
                case 2:
                    return Web.ImageQuality.M;
                case 1:
                default:
                    return Web.ImageQuality.L;
            }
        }

        /// <summary>
        /// The reverse mapping loses detail: S, SM and M all become 2, which reads back as M, and
        /// XL becomes 1, which reads back as L.
        /// </summary>
        public static int ToInt(this Web.ImageQuality value)
        {
            switch (value)
            {
                case Web.ImageQuality.XS:
                    return 0;
                case Web.ImageQuality.S:
                case Web.ImageQuality.SM:
                case Web.ImageQuality.M:
                    return 2;
                case Web.ImageQuality.L:
                case Web.ImageQuality.XL:
                default:
                    return 1;
            }
        }
    }
}
