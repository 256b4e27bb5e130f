/*
 * Shortens the text of a hosted TextBlock one character at a time during measure until it fits the
 * available width, keeping the untrimmed text aside. A property-change handler tells the trimmer's
 * own writes apart from outside ones, so text set from outside becomes the new full text and
 * triggers another measure.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using ElreRo.Extensions;

namespace ElreRo.UserControls.Controls
{
    /// <summary>
    /// Holds a TextBlock and shortens its text to the width it is given, with an ellipsis at
    /// EllipsisPosition. Text set on the block later is taken as the new full text.
    /// </summary>
    public class TextBlockTrimmer : ContentControl
    {
        private string _fullText;
        private string _shownText;

        public EllipsisPosition EllipsisPosition { get; set; }

        protected override void OnContentChanged(object oldContent, object newContent)
        {
            base.OnContentChanged(oldContent, newContent);
            if (newContent is TextBlock textBlock)
            {
                _fullText = textBlock.Text;
                DependencyPropertyDescriptor.FromProperty(TextBlock.TextProperty, typeof(TextBlock)).AddValueChanged(textBlock, (s, e) =>
                {
                    // Skips the change this control made in MeasureOverride; otherwise the trimmed
                    // text would replace the full text.
                    if (textBlock.Text == _shownText) return;
                    _fullText = textBlock.Text;
                    InvalidateMeasure();
                });
            }
        }

        protected override Size MeasureOverride(Size constraint)
        {
            if (Content is TextBlock textBlock && _fullText != null)
            {
                var text = _fullText;
                // Cuts from Length-1 down to 1 kept character, so the shortest result is one
                // character plus the ellipsis: "abcdef" with End tries "abcde…", then "abcd…", and
                // so on down to "a…". An infinite width never cuts.
                for (var keep = _fullText.Length - 1; keep > 0 && textBlock.GetNeededSize(text).Width > constraint.Width; keep--)
                    text = Cut(keep);
                // _shownText is set before Text, so the change handler above already sees the two
                // as equal.
                textBlock.Text = _shownText = text;
            }
            return base.MeasureOverride(constraint);
        }

        private string Cut(int keep)
        {
            switch (EllipsisPosition)
            {
                case EllipsisPosition.Start: return "…" + _fullText.Substring(_fullText.Length - keep);
                case EllipsisPosition.End: return _fullText.Substring(0, keep) + "…";
                // Middle: keep/2 characters from the start and the rest from the end, so keep 5 on
                // "abcdefgh" gives "ab…fgh". Any value other than Start or End lands here.
                default: return _fullText.Substring(0, keep / 2) + "…" + _fullText.Substring(_fullText.Length - (keep - keep / 2));
            }
        }
    }
}
