// Stands in for the Android phone's native views when Xamarin.Forms measures them: sizes estimated from the text and the control kind.
using System;
using System.Linq;
using Xamarin.Forms;

namespace CyleRia.AndroidHost
{
    /// <summary>
    /// Estimates what Android's views would measure, so Forms' layout gives plausible bounds.
    /// </summary>
    internal static class NativeSize
    {
        public static SizeRequest Measure(VisualElement view, double widthConstraint, double heightConstraint)
        {
            switch (view)
            {
                // Text width comes from TextMeasure's fixed per-character fractions scaled by font
                // size, and the font family is ignored, unlike Android, which measures each glyph
                // of the actual typeface.
                case Label label:
                    return MeasureText(LabelText(label), label.FontSize, label.LineBreakMode, label.MaxLines, label.Padding, widthConstraint, 0);
                case Button button:
                {
                    var padding = button.Padding;
                    var text = MeasureText(button.Text, button.FontSize, LineBreakMode.WordWrap, -1, padding, widthConstraint, 0);
                    var width = Math.Max(text.Request.Width + 32, 64);
                    var height = Math.Max(text.Request.Height + 16, 48);
                    return new SizeRequest(new Size(Fit(width, widthConstraint), height), new Size(Math.Min(width, 64), 48));
                }
                case Entry entry:
                {
                    var shown = string.IsNullOrEmpty(entry.Text) ? entry.Placeholder : entry.Text;
                    var width = TextMeasure.Width(shown, entry.FontSize) + 20;
                    return new SizeRequest(new Size(Fit(Math.Max(width, 48), widthConstraint), Math.Max(45, entry.FontSize * 1.2 + 24)));
                }
                case Editor editor:
                {
                    var shown = string.IsNullOrEmpty(editor.Text) ? editor.Placeholder : editor.Text;
                    var text = MeasureText(shown, editor.FontSize, LineBreakMode.WordWrap, -1, new Thickness(10, 12), widthConstraint, 0);
                    return new SizeRequest(new Size(Fit(Math.Max(text.Request.Width, 48), widthConstraint), Math.Max(45, text.Request.Height)));
                }
                case SearchBar searchBar:
                    return new SizeRequest(new Size(Fit(200, widthConstraint), 48));
                case Picker _:
                case DatePicker _:
                case TimePicker _:
                    return new SizeRequest(new Size(Fit(120, widthConstraint), 45));
                // Any image with a source gets a fixed 24 by 24 request, unlike an Android image
                // view, which sizes itself to the intrinsic dimensions of the loaded drawable.
                case Image image:
                    return image.Source == null ? new SizeRequest(Size.Zero) : new SizeRequest(new Size(24, 24), Size.Zero);
                case ActivityIndicator _:
                    return new SizeRequest(new Size(48, 48));
                case Switch _:
                    return new SizeRequest(new Size(52, 32));
                case CheckBox _:
                    return new SizeRequest(new Size(32, 32));
                case Slider _:
                    return new SizeRequest(new Size(Fit(200, widthConstraint), 32));
                case ProgressBar _:
                    return new SizeRequest(new Size(Fit(200, widthConstraint), 4));
                case Stepper _:
                    return new SizeRequest(new Size(104, 40));
                default:
                    // Lists, web views, players: they take the room they are given.
                    return new SizeRequest(new Size(Finite(widthConstraint, 360), Finite(heightConstraint, 200)), new Size(40, 40));
            }
        }

        internal static string LabelText(Label label)
        {
            if (label.FormattedText != null && label.FormattedText.Spans.Count > 0)
            {
                return string.Concat(label.FormattedText.Spans.Select(s => s.Text));
            }

            return label.Text;
        }

        private static SizeRequest MeasureText(string text, double fontSize, LineBreakMode mode, int maxLines, Thickness padding, double widthConstraint, double minWidth)
        {
            fontSize = fontSize > 0 ? fontSize : 14;
            var lineHeight = Math.Ceiling(fontSize * 1.2);

            if (string.IsNullOrEmpty(text))
            {
                return new SizeRequest(new Size(padding.HorizontalThickness, lineHeight + padding.VerticalThickness), Size.Zero);
            }

            var available = double.IsInfinity(widthConstraint) || double.IsNaN(widthConstraint) ? double.PositiveInfinity : Math.Max(0, widthConstraint - padding.HorizontalThickness);
            var wraps = mode == LineBreakMode.WordWrap || mode == LineBreakMode.CharacterWrap;
            double width = 0;
            var lines = 0;

            foreach (var paragraph in text.Replace("\r\n", "\n").Split('\n'))
            {
                var paragraphWidth = TextMeasure.Width(paragraph, fontSize);

                // Wrapped line count is the paragraph width divided by the available width,
                // rounded up, with no breaking at word boundaries, unlike Android's line breaker,
                // which moves whole words to the next line.
                if (wraps && paragraphWidth > available && available > 0)
                {
                    lines += (int)Math.Ceiling(paragraphWidth / available);
                    width = available;
                }
                else
                {
                    lines += 1;
                    width = Math.Max(width, Math.Min(paragraphWidth, available));
                }
            }

            if (!wraps)
            {
                lines = Math.Max(1, text.Count(c => c == '\n') + 1);
            }

            if (maxLines > 0)
            {
                lines = Math.Min(lines, maxLines);
            }

            width = Math.Max(width, minWidth);
            var request = new Size(Math.Ceiling(width) + padding.HorizontalThickness, lines * lineHeight + padding.VerticalThickness);
            var minimum = new Size(Math.Min(request.Width, fontSize + padding.HorizontalThickness), lineHeight + padding.VerticalThickness);
            return new SizeRequest(request, minimum);
        }

        private static double Fit(double wanted, double constraint)
        {
            return double.IsInfinity(constraint) || double.IsNaN(constraint) ? wanted : Math.Min(wanted, constraint);
        }

        private static double Finite(double constraint, double fallback)
        {
            return double.IsInfinity(constraint) || double.IsNaN(constraint) ? fallback : constraint;
        }
    }

    /// <summary>
    /// Text width in dp for a Roboto-like font: per-character widths as fractions of the font size.
    /// </summary>
    internal static class TextMeasure
    {
        public static double Width(string text, double fontSize)
        {
            if (string.IsNullOrEmpty(text))
            {
                return 0;
            }

            double em = 0;

            foreach (var c in text)
            {
                em += CharWidth(c);
            }

            return em * (fontSize > 0 ? fontSize : 14);
        }

        private static double CharWidth(char c)
        {
            if (c == ' ')
            {
                return 0.25;
            }

            if ("il.,:;'|!Ijtf()[]".IndexOf(c) >= 0)
            {
                return 0.28;
            }

            if ("mwMW@".IndexOf(c) >= 0)
            {
                return 0.85;
            }

            if (char.IsUpper(c) || char.IsDigit(c))
            {
                return char.IsDigit(c) ? 0.56 : 0.65;
            }

            return 0.52;
        }
    }
}
