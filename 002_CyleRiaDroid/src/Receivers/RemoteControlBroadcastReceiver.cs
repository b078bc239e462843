/*
 * Receives media-button broadcasts and forwards each recognized key press to a service in this
 * app. It acts only on key-down events and starts the service through an intent whose action names
 * the command. Keys it does not map are ignored.
 */
using Android.App;
using Android.Content;
using Android.Views;

namespace CyleRia.Droid.Receivers
{
    [BroadcastReceiver]
    [IntentFilter(new[] { Android.Content.Intent.ActionMediaButton })]
    public class RemoteControlBroadcastReceiver : BroadcastReceiver
    {
        // The Java class name of this receiver.
        public string ComponentName => Class.Name;

        public override void OnReceive(Context context, Intent intent)
        {
            if (intent.Action != Android.Content.Intent.ActionMediaButton)
                return;

            var keyEvent = (KeyEvent)intent.GetParcelableExtra(Android.Content.Intent.ExtraKeyEvent);
            // Only the down event is acted on, so one button press triggers one command rather
            // than one for down and another for up.
            if (keyEvent.Action != KeyEventActions.Down)
                return;

            string serviceAction = null;
            // Play/pause and the headset hook both map to the toggle action; any other key leaves
            // serviceAction null and nothing is started.
            switch (keyEvent.KeyCode)
            {
                case Keycode.MediaPlayPause:
                case Keycode.Headsethook:
                    serviceAction = "com.xamarin.action.TOGGLEPLAYBACK";
                    break;
                case Keycode.MediaPlay:
                    serviceAction = "com.fenvanex.app.PLAY";
                    break;
                case Keycode.MediaPause:
                    serviceAction = "com.fenvanex.app.PAUSE";
                    break;
                case Keycode.MediaStop:
                    serviceAction = "com.fenvanex.app.STOP";
                    break;
            }

            if (serviceAction != null)
            {
                var service = new Android.Content.Intent(serviceAction);
                // Setting the package limits the intent to services inside this app.
                service.SetPackage(context.PackageName);
                context.StartService(service);
            }
        }
    }
}
