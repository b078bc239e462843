/*
 * Turns taps and long presses on a native view into the click and long-press commands that
 * LongPressedEffect stores on the element. When attaching, it picks one of two paths. If a
 * CustomScrollViewRenderer instance exists, it reads raw touch events and times the press itself.
 * Otherwise it uses the view's own Click and LongClick events. Both paths end in Click or
 * LongClick, which look up the command and its parameter on Element each time they run. The timer,
 * the down point and the last action are shared state between the touch handler and the timer
 * callback.
 */
using Android.Views;
using System;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using CyleRia.Droid.Renderers;
using CyleRia.Effects;
using CyleRia.Extensions;
using View = Android.Views.View;

namespace CyleRia.Droid.Effects
{
    public class AndroidLongPressedEffect : PlatformEffect
    {
        /// <summary>
        /// Guards against subscribing handlers twice when OnAttached runs again before OnDetached.
        /// </summary>
        private bool _attached;
        private System.Timers.Timer _timer;
        /// <summary>
        /// Finger position at the last Down event, used as the origin for the move threshold.
        /// </summary>
        private Point _downCoordinates;
        /// <summary>
        /// Last action that changed the press state; Up counts as a tap only while this is still
        /// Down.
        /// </summary>
        private MotionEventActions _prevAction;

        public static void Initialize()
        {
        }

        protected override void OnElementPropertyChanged(System.ComponentModel.PropertyChangedEventArgs args)
        {
            base.OnElementPropertyChanged(args);
        }

        public AndroidLongPressedEffect()
        {
        }

        protected override void OnAttached()
        {
            if (!_attached)
            {
                if (Control != null)
                {
                    // Inside the scroll view the effect handles raw Touch itself, so that it can
                    // stop the parent from intercepting the gesture while the press is timed.
                    if (CustomScrollViewRenderer.Instance != null)
                    {
                        Control.Touch += Control_Touch;
                    }
                    else
                    {
                        Control.Clickable = true;
                        Control.LongClickable = true;
                        Control.Click += ClickHendler;
                        Control.LongClick += LongClickHendler;
                    }
                }
                else
                {
                    // The same choice as above, applied to Container when the effect has no
                    // Control.
                    if (CustomScrollViewRenderer.Instance != null)
                    {
                        Container.Touch += Control_Touch;
                    }
                    else
                    {
                        Container.Clickable = true;
                        Container.LongClickable = true;
                        Container.Click += ClickHendler;
                        Container.LongClick += LongClickHendler;
                    }
                }

                _attached = true;
            }
        }

        void ClickHendler(object sender, EventArgs e)
        {
            Click();
        }

        void LongClickHendler(object sender, Android.Views.View.LongClickEventArgs e)
        {
            LongClick();
        }

        void Control_Touch(object sender, Android.Views.View.TouchEventArgs e)
        {
            var renderer = CustomScrollViewRenderer.Instance;

            // Masking strips the pointer index bits, so secondary-pointer variants of Down and Up
            // reach the same cases.
            switch (e.Event.Action & MotionEventActions.Mask)
            {
                case MotionEventActions.Down:
                    // Stops the scroll view from taking over the gesture while a long press may
                    // still follow.
                    renderer?.RequestDisallowInterceptTouchEvent(true);

                    _downCoordinates = new Point(e.Event.GetX(), e.Event.GetY());
                    StartTimer();
                    _prevAction = e.Event.Action;
                    break;

                // A small jitter breaks out before _prevAction is updated, so a Down, a few tiny
                // moves and then an Up still counts as a tap.
                case MotionEventActions.Move:
                    {
                        // The move is ignored while both axes stay within 5 px, so the press is
                        // cancelled when either axis moves 5 px or more.
                        if (Math.Abs(_downCoordinates.X - e.Event.GetX()) < 5 
                            && Math.Abs(_downCoordinates.Y - e.Event.GetY()) < 5)
                        break;

                        // A real drag hands the gesture back to the scroll view and cancels the
                        // pending long press, and an Up after it runs no click.
                        renderer?.RequestDisallowInterceptTouchEvent(false);

                        StopTimer();
                        _prevAction = e.Event.Action;
                    } break;

                case MotionEventActions.Up:
                    renderer?.RequestDisallowInterceptTouchEvent(false);

                    // After the timer has fired, StopTimer has called Stop, which clears Enabled.
                    // A release after a long press therefore does not also run a click.
                    if (_prevAction == MotionEventActions.Down
                        && _timer != null && _timer.Enabled)
                    {
                        StopTimer();
                        Click();
                    }

                    _prevAction = e.Event.Action;
                    break;
            }
        }

        /// <summary>
        /// Each press creates a new one-shot 650 ms timer, and AutoReset false makes it fire at
        /// most once.
        /// </summary>
        private void StartTimer()
        {
            _timer = new System.Timers.Timer();
            _timer.Interval = 650;
            _timer.Elapsed += OnTimedEvent;
            _timer.AutoReset = false;
            _timer.Enabled = true;
        }

        /// <summary>
        /// The field is not cleared here, so later checks rely on Enabled having been set to false
        /// by Stop.
        /// </summary>
        private void StopTimer()
        {
            if (_timer != null)
            {
                _timer.Stop();
                _timer.Dispose();
            }
        }

        /// <summary>
        /// Elapsed is raised on a thread-pool thread, so the command is marshalled to the UI thread
        /// before it runs.
        /// </summary>
        private void OnTimedEvent(object sender, System.Timers.ElapsedEventArgs e)
        {
            StopTimer();

            Device.BeginInvokeOnMainThread(() =>
            {
                LongClick();
            });
        }

        /// <summary>
        /// A missing click command makes a tap do nothing.
        /// </summary>
        void Click()
        {
            var command = LongPressedEffect.GetClickCommand(Element);
            if (command != null)
            {
                command.Execute(LongPressedEffect.GetClickCommandParameter(Element));
            }
        }

        void LongClick()
        {
            var command = LongPressedEffect.GetLongPressCommand(Element);
            if (command != null)
            {
                command.Execute(LongPressedEffect.GetLongPressCommandParameter(Element));
            }
        }

        /// <summary>
        /// Handlers are removed from both Control and Container because the path chosen at attach
        /// time is not recorded.
        /// </summary>
        protected override void OnDetached()
        {
            if (_attached)
            {
                if (Control != null)
                {
                    Control.Touch -= Control_Touch;
                    Control.Click -= ClickHendler;
                    Control.LongClick -= LongClickHendler;
                }
                if (Container != null)
                {
                    Container.Touch -= Control_Touch;
                    Container.Click -= ClickHendler;
                    Container.LongClick -= LongClickHendler;
                }
                _attached = false;
            }
        }
    }
}
