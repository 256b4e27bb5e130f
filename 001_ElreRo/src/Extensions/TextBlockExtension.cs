/*
 * Measures how large a string would be if drawn with a TextBlock's font family, style, weight,
 * stretch and size at its current DPI.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ElreRo.Extensions
{
    public static class TextBlockExtension
    {
        public static Size GetNeededSize(this TextBlock tBlock, string candidate)
        {
            // No maximum width is set, so the text is measured without wrapping, and the black
            // brush does not affect the size.
            var formattedText = new FormattedText(candidate, System.Globalization.CultureInfo.CurrentCulture, System.Windows.FlowDirection.LeftToRight, new Typeface(tBlock.FontFamily, tBlock.FontStyle, tBlock.FontWeight, tBlock.FontStretch), tBlock.FontSize, System.Windows.Media.Brushes.Black, VisualTreeHelper.GetDpi(tBlock).PixelsPerDip);
            return new Size(formattedText.Width, formattedText.Height);
        }
    }
}
