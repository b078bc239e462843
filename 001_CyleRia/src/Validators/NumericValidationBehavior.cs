/*
 * Keeps an Entry to a positive whole number: no leading zero and digits only.
 */
using System.Linq;
using Xamarin.Forms;

namespace CyleRia.Validators
{
    public class NumericValidationBehavior : Behavior<Entry>
    {
        protected override void OnAttachedTo(Entry entry)
        {
            entry.TextChanged += OnEntryTextChanged;
            base.OnAttachedTo(entry);
        }

        protected override void OnDetachingFrom(Entry entry)
        {
            entry.TextChanged -= OnEntryTextChanged;
            base.OnDetachingFrom(entry);
        }

        static void OnEntryTextChanged(object sender, TextChangedEventArgs args)
        {
            if (!string.IsNullOrWhiteSpace(args.NewTextValue))
            {
                // A leading '0' makes the text invalid, so typing "0" clears the field and "05"
                // becomes "0" and then "".
                var isValid = args.NewTextValue.FirstOrDefault() != '0' && (args.NewTextValue.ToCharArray().All(x => char.IsDigit(x)) || string.IsNullOrEmpty(args.NewTextValue));
                ((Entry)sender).Text = isValid ? args.NewTextValue : args.NewTextValue.Remove(args.NewTextValue.Length - 1);
            }
        }
    }
}
