/*
 * Keeps an Entry to letters and digits by removing the last character whenever the new text
 * contains any other character.
 */
using System.Linq;
using Xamarin.Forms;

namespace CyleRia.Validators
{
    public class EntryValidationBehavior : Behavior<Entry>
    {
        protected override void OnAttachedTo(Entry entry)
        {
            // The handler is unsubscribed in OnDetachingFrom, so attaching and detaching must
            // happen in pairs.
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
            // Text that is empty or only whitespace is left as it is.
            if (!string.IsNullOrWhiteSpace(args.NewTextValue))
            {
                var isValid = args.NewTextValue.ToCharArray().All(x => char.IsLetterOrDigit(x));
                ((Entry)sender).Text = isValid ? args.NewTextValue : args.NewTextValue.Remove(args.NewTextValue.Length - 1);
            }
        }
    }
}
