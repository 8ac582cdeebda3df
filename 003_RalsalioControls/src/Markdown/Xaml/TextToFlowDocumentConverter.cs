/*
 * Turns a bound string into the result of Markdown.Transform for WPF data binding, in one
 * direction only. XAML can supply a configured instance through the Markdown dependency property.
 * When that property is unset, a default Markdown is created lazily and reused.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace Markdown.Xaml
{
    public class TextToFlowDocumentConverter : DependencyObject, IValueConverter
    {
        public static readonly DependencyProperty MarkdownProperty = DependencyProperty.Register("Markdown", typeof (Markdown),
                                                                                                 typeof (
                                                                                                     TextToFlowDocumentConverter
                                                                                                     ));

        /// <summary>
        /// Built only on the first conversion that runs without an assigned Markdown, then kept for
        /// all later conversions.
        /// </summary>
        private Lazy<Markdown> mMarkdown = new Lazy<Markdown>(() => new Markdown());

        public Markdown Markdown
        {
            get { return (Markdown)GetValue(MarkdownProperty); }
            set { SetValue(MarkdownProperty, value); }
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
                return null;

            // A value that is not a string throws InvalidCastException here. A null value has
            // already returned null.
            var text = (string)value;
            var markdown = Markdown ?? mMarkdown.Value;

            return markdown.Transform(text);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Converting back always throws, so two-way bindings to this converter cannot push
            // values.
            throw new NotSupportedException();
        }
    }
}
