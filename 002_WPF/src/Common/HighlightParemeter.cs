/*
 * Options for the highlight converter: a background brush for matched text and an optional font
 * weight for unmatched text.
 */
using System.Windows;
using System.Windows.Media;

namespace WPF.Common
{
    public class HighlightParemeter
    {
        public Brush MatchBrush { get; set; }

        public FontWeight? UnmatchFontWeight { get; set; }
    }
}
