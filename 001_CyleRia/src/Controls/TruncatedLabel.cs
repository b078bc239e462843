using Xamarin.Forms;

namespace CyleRia.Controls
{
    /// <summary>
    /// Label capped to NumberOfLines with an ending ellipsis; null means no cap. The platform
    /// renderer reads the value, and MaxLines follows it so the cap also holds without one.
    /// </summary>
    public class TruncatedLabel : Label
    {
        public static readonly BindableProperty NumberOfLinesProperty =
            BindableProperty.Create(
                nameof(NumberOfLines),
                typeof(int?),
                typeof(TruncatedLabel),
                null,
                propertyChanged: OnNumberOfLinesChanged);

        public int? NumberOfLines
        {
            get => (int?)GetValue(NumberOfLinesProperty);
            set => SetValue(NumberOfLinesProperty, value);
        }

        private static void OnNumberOfLinesChanged(BindableObject bindable, object oldValue, object newValue)
        {
            // -1 is the Label default for "no limit".
            if (bindable is TruncatedLabel label)
                label.MaxLines = (newValue as int?) ?? -1;
        }
    }
}
