/*
 * Stops an Entry from growing past MaxLength by restoring the previous text whenever the new text
 * is longer.
 */
using Xamarin.Forms;

namespace CyleRia.Validators
{
    public class SymbolsCountValidationBehavior : Behavior<Entry>
    {
        /// <summary>
        /// MaxLength must be set. At its default of 0, any non-empty text is reverted.
        /// </summary>
        public int MaxLength { get; set; }

        private Entry _entry;

        protected override void OnAttachedTo(Entry entry)
        {
            entry.TextChanged += OnEntryTextChanged;
            // The entry is stored so the handler can restore text on it; it is cleared on detach.
            _entry = entry;
            base.OnAttachedTo(entry);
        }

        protected override void OnDetachingFrom(Entry entry)
        {
            entry.TextChanged -= OnEntryTextChanged;
            _entry = null;
            base.OnDetachingFrom(entry);
        }

        private void OnEntryTextChanged(object sender, TextChangedEventArgs args)
        {
            // A null NewTextValue is ignored.
            if (args?.NewTextValue == null)
            {
                return;
            }

            if (args.NewTextValue.Length > MaxLength)
            {
                // Restores the whole previous text, so a paste that would pass the limit is
                // rejected entirely rather than cut short.
                _entry.Text = args.OldTextValue;
            }
        }
    }
}
