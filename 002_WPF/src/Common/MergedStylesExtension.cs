/*
 * A markup extension that produces a style based on BasedOn, with MergeStyle's setters and
 * triggers appended, and OtherStyle's after those. Their BasedOn chains are included as well.
 */
using System.Windows;
using System.Windows.Markup;

namespace WPF.Common
{
    [MarkupExtensionReturnType(typeof(Style))]
    public class MergedStylesExtension : MarkupExtension
    {
        public Style BasedOn { get; set; }
        public Style MergeStyle { get; set; }
        public Style OtherStyle { get; set; }

        public override object ProvideValue(System.IServiceProvider serviceProvider)
        {
            // With nothing to merge, BasedOn is returned as is, and it may be null. Once
            // MergeStyle is set, BasedOn must be non-null.
            if (MergeStyle == null)
                return BasedOn;

            // The new style inherits BasedOn through its own BasedOn link, so only the merged
            // styles' contents are copied.
            Style newStyle = new Style(BasedOn.TargetType, BasedOn);
            MergeWithStyle(newStyle, MergeStyle);
            // Applied after MergeStyle, so its setters come later in the list.
            if (OtherStyle != null)
                MergeWithStyle(newStyle, OtherStyle);

            return newStyle;
        }

        /// <summary>
        /// Applies the BasedOn chain of mergeStyle from root to nearest parent, then mergeStyle
        /// itself last.
        /// </summary>
        public static void MergeWithStyle(Style style, Style mergeStyle)
        {
            if (mergeStyle.BasedOn != null)
            {
                MergeWithStyle(style, mergeStyle.BasedOn);
            }

            MergeStyleElements(style, mergeStyle);
        }

        public static void MergeStyleElements(Style style, Style mergeStyle)
        {
            // The same setter and trigger objects are added to the target style. They are not
            // copied.
            foreach (var setter in mergeStyle.Setters)
            {
                style.Setters.Add(setter);
            }
            foreach (var trigger in mergeStyle.Triggers)
            {
                style.Triggers.Add(trigger);
            }
        }
    }
}
