/*
 * Frame renderer that reports raw touch presses to an AnimatedFrame and ignores background color
 * calls. Down calls ClickedDown, and Up or Cancel calls ClickedUp. Every event is left unhandled
 * so that normal touch processing continues.
 */
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Views;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms.Platform.Android.AppCompat;
using CyleRia.Controls;

namespace CyleRia.Droid.Renderers
{
    public class AnimatedFrameRenderer : Xamarin.Forms.Platform.Android.AppCompat.FrameRenderer
    {
        public AnimatedFrameRenderer(Android.Content.Context context) : base(context)
        {
        }

        public AnimatedFrameRenderer(System.IntPtr javaReference, JniHandleOwnership transfer)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Frame> e)
        {
            base.OnElementChanged(e);

            // A new handler is added each time OnElementChanged runs, and none is removed here.
            Touch += (sender, e2) =>
                        {
                            // The full Action value is compared without masking, so pointer-down
                            // and pointer-up events of extra fingers match none of these branches.
                            if (e2.Event.Action == MotionEventActions.Down)
                            {
                                (Element as AnimatedFrame).ClickedDown();
                            }
                            else if (e2.Event.Action == MotionEventActions.Up)
                            {
                                (Element as AnimatedFrame).ClickedUp();
                            }
                            else if (e2.Event.Action == MotionEventActions.Cancel)
                            {
                                (Element as AnimatedFrame).ClickedUp();
                            }

                            // Leaving the event unhandled lets the view's default touch processing
                            // still run.
                            e2.Handled = false;
                        };

        }

        /// <summary>
        /// The empty body discards any color passed in, so calls through this method leave the
        /// background unchanged.
        /// </summary>
        public override void SetBackgroundColor(Color color)
        {
           
        }
    }
}
