using System;
using System.Globalization;
using System.Windows.Data;
using Ralsalio.Card.Items;
using Ralsalio.Controls.Helpers;

namespace Ralsalio.Controls
{
    /// <summary>
    /// Shows a CardImage: its inline (base-64) picture, or its file under the images folder at the
    /// size that suits the height given as the converter parameter (full size without one). Anything
    /// that is not a CardImage, or a picture that cannot be read, gives null.
    /// </summary>
    [ValueConversion(typeof(CardImage), typeof(System.Windows.Media.ImageSource))]
    public class CardImageConverter : IValueConverter
    {
        public static readonly CardImageConverter Default = new CardImageConverter();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var image = value as CardImage;
            if (image == null)
                return null;

            double height;
            if (parameter == null || !double.TryParse(parameter.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out height))
                height = double.MaxValue;

            return new CardImageSource(Env.ImagesFolder, image).Quantise(height);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
