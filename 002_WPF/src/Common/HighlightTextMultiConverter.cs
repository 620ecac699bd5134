/*
 * Builds a TextBlock that shows the first bound string with every case-insensitive match of the
 * second string highlighted. Matches count only at word starts. Matches become runs that carry the
 * parameter's brush, and the text between them carries its optional weight. A new TextBlock is
 * returned on each conversion, and the converter only works one way.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;

namespace WPF.Common
{
    public class HighlightTextMultiConverter : IMultiValueConverter
    {
        #region IMultiValueConverter Members

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Any other number of bound values produces null rather than an exception.
            if (values.Length == 2)
            {
                String searchText = values[0] as String;
                // Escaping makes the filter a literal string, so characters such as '.' or '('
                // match themselves. A null filter becomes empty.
                String patternText = Regex.Escape(values[1] as String ?? String.Empty);

                if (String.IsNullOrEmpty(searchText))
                {
                    return null;
                }

                HighlightParemeter highlightParemeter;
                // A missing or wrong-typed parameter gives defaults: no brush and no weight
                // change, so matches look like plain text.
                if (parameter == null || !(parameter is HighlightParemeter))
                {
                    highlightParemeter = new HighlightParemeter();
                }
                else
                {
                    highlightParemeter = (HighlightParemeter)parameter;
                }


                TextBlock textBlock = new TextBlock();

                // An empty filter shows the whole text as a single unhighlighted run.
                if (String.IsNullOrEmpty(patternText))
                {
                    textBlock.Inlines.Add(searchText);
                    return textBlock;
                }

                // The leading \b limits matches to word starts. Example: for "Red Rover" with
                // filter "r", the runs are "", "R", "ed ", "R" and "over".
                Regex regex = new Regex(@"\b" + patternText, RegexOptions.IgnoreCase);
                int first = 0;

                foreach (Match match in regex.Matches(searchText))
                {
                    // The gap between the previous match end and this match. It is empty when the
                    // text starts with a match or two matches touch.
                    Run unmatchedRun = new Run(searchText.Substring(first, match.Index - first));

                    if (highlightParemeter.UnmatchFontWeight != null)
                        unmatchedRun.FontWeight = (highlightParemeter.UnmatchFontWeight ?? FontWeights.Normal);

                    textBlock.Inlines.Add(unmatchedRun);   // non highlighted portion

                    Run matchedRun = new Run(match.Value);

                    if (highlightParemeter.MatchBrush != null)
                        matchedRun.Background = highlightParemeter.MatchBrush;

                    textBlock.Inlines.Add(matchedRun);  // highlighted portion
                    first = match.Index + match.Length;
                }

                // The tail after the last match, or the whole text when nothing matched.
                Run last = new Run(searchText.Substring(first, searchText.Length - first));
                if (highlightParemeter.UnmatchFontWeight != null)
                    last.FontWeight = (highlightParemeter.UnmatchFontWeight ?? FontWeights.Normal);

                textBlock.Inlines.Add(last);    // non highlighted portion

                return textBlock;
            }

            return null;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
