using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace CyleRia.Controls
{
    /// <summary>
    /// A label that runs a bound command when tapped and exposes ClickedDown and ClickedUp for a
    /// short press fade.
    /// </summary>
    public class AnimatedLabel : Label
    {
        /// <summary>
        /// The command property.
        /// </summary>
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(AnimatedFrame));

        /// <summary>
        /// The command parameter property
        /// </summary>
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(AnimatedFrame));

        /// <summary>
        /// Occurs when clicked.
        /// </summary>
        public event EventHandler Clicked;

        /// <summary>
        /// The command property.
        /// </summary>
        /// <value>
        /// The command.
        /// </value>
        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        /// <summary>
        /// The command parameter.
        /// </summary>
        /// <value>The command parameter.</value>
        public object CommandParameter
        {
            get { return GetValue(CommandParameterProperty); }
            set { SetValue(CommandParameterProperty, value); }
        }

        /// <summary>
        /// Gets the command.
        /// </summary>
        /// <value>The command.</value>
        private ICommand TransitionCommand => new Command(() =>
        {
            // Clicked fires even when the label is disabled or has no command; only the command
            // depends on those.
            Clicked?.Invoke(this, EventArgs.Empty);

            // IsEnabled is checked at tap time, so disabling the label later still blocks the
            // command.
            if (Command != null && IsEnabled)
            {
                Command.Execute(CommandParameter);
            }

        });

        /// <summary>
        /// Initializes a new instance of the <see cref="AnimatedLabel"/> class.
        /// </summary>
        public AnimatedLabel()
        {
            Initialize();
        }

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        private void Initialize()
        {
            // Each read of TransitionCommand builds a new command, so the recognizer keeps the one
            // given here.
            GestureRecognizers.Add(new TapGestureRecognizer { Command = TransitionCommand });
        }

        /// <summary>
        /// Clickeds the down.
        /// </summary>
        public void ClickedDown() => this.FadeTo(0.6, 50, Easing.SinIn);

        /// <summary>
        /// Clickeds up.
        /// </summary>
        public void ClickedUp() => this.FadeTo(1, 50, Easing.SinOut);
    }
}
