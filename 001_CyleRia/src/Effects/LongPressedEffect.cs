/*
 * Routing effect for click and long-press handling, resolved by the platform under the name
 * CyleRia.LongPressedEffect. The commands and parameters it uses are stored on the attached view
 * as attached properties, not on the effect, and are read and written through the static Get/Set
 * pairs.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace CyleRia.Effects
{
    public class LongPressedEffect : RoutingEffect
    {
        /// <summary>
        /// Each attached property defaults to null, so the getter returns null for a view that has
        /// no command set.
        /// </summary>
        public static readonly BindableProperty ClickCommandProperty =
            BindableProperty.CreateAttached("ClickCommand", typeof(ICommand), typeof(LongPressedEffect), null);

        public static readonly BindableProperty ClickCommandParameterProperty =
            BindableProperty.CreateAttached("ClickCommandParameter", typeof(object), typeof(LongPressedEffect), null);

        public static readonly BindableProperty LongPressCommandProperty =
            BindableProperty.CreateAttached("LongPressCommand", typeof(ICommand), typeof(LongPressedEffect), null);

        public static readonly BindableProperty LongPressCommandParameterProperty =
            BindableProperty.CreateAttached("LongPressCommandParameter", typeof(object), typeof(LongPressedEffect), null);

        /// <summary>
        /// The base string is the resolution group name and the effect name joined with a dot. It
        /// must match the platform export, or the effect resolves to nothing.
        /// </summary>
        public LongPressedEffect() : base("CyleRia.LongPressedEffect")
        {
        }

        public static ICommand GetClickCommand(BindableObject view)
        {
            // The cast fails only if something other than an ICommand was stored; an unset
            // property gives null.
            return (ICommand)view.GetValue(ClickCommandProperty);
        }

        /// <summary>
        /// Accessor names must match the attached property names for XAML to find them, as in
        /// LongPressedEffect.ClickCommand on a view.
        /// </summary>
        public static void SetClickCommand(BindableObject view, ICommand value)
        {
            view.SetValue(ClickCommandProperty, value);
        }

        public static object GetClickCommandParameter(BindableObject view)
        {
            return view.GetValue(ClickCommandParameterProperty);
        }

        public static void SetClickCommandParameter(BindableObject view, object value)
        {
            view.SetValue(ClickCommandParameterProperty, value);
        }

        public static ICommand GetLongPressCommand(BindableObject view)
        {
            return (ICommand)view.GetValue(LongPressCommandProperty);
        }

        public static void SetLongPressCommand(BindableObject view, ICommand value)
        {
            view.SetValue(LongPressCommandProperty, value);
        }

        public static object GetLongPressCommandParameter(BindableObject view)
        {
            return view.GetValue(LongPressCommandParameterProperty);
        }

        public static void SetLongPressCommandParameter(BindableObject view, object value)
        {
            view.SetValue(LongPressCommandParameterProperty, value);
        }
    }
}
