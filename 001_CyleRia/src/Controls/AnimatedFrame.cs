using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace CyleRia.Controls
{
    /// <summary>
    /// A frame that runs a bound command when tapped and exposes ClickedDown and ClickedUp for a
    /// short press fade.
    /// </summary>
    public class AnimatedFrame : Frame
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
            // Clicked fires even when the frame is disabled or has no command; only the command
            // depends on those.
            Clicked?.Invoke(this, EventArgs.Empty);

            // IsEnabled is checked at tap time, so disabling the frame later still blocks the
            // command.
            if (Command != null && IsEnabled)
            {
                Command.Execute(CommandParameter);
            }
        });

        /// <summary>
        /// Initializes a new instance of the <see cref="AnimatedFrame"/> class.
        /// </summary>
        public AnimatedFrame()
        {
            this.Initialize();
        }

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        private void Initialize()
        {
            // The tap recognizer is the only path by which a tap reaches the command or the
            // Clicked event.
            GestureRecognizers.Add(new TapGestureRecognizer { Command = TransitionCommand });
        }

        /// <summary>
        /// Clickeds the down.
        /// </summary>
        public void ClickedDown() => this.FadeTo(0.8, 50, Easing.SinIn);

        /// <summary>
        /// Clickeds up.
        /// </summary>
        public void ClickedUp() => this.FadeTo(1, 50, Easing.SinOut);
    }
}
