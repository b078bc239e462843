/*
 * Adds a bindable integer MaxLines, defaulting to 1, to a Label; the class itself only stores the
 * value and does nothing else with it.
 */
using Xamarin.Forms;

namespace CyleRia.Controls
{
    public class CustomLabel: Label
    {
        public static readonly BindableProperty MaxLinesProperty =
           BindableProperty.Create(
               nameof(MaxLines),
               typeof(int),
               typeof(CustomLabel),
               1);

        public int MaxLines
        {
            get => (int)GetValue(MaxLinesProperty);
            set => SetValue(MaxLinesProperty, value);
        }

        public CustomLabel()
        {
        }
    }
}
