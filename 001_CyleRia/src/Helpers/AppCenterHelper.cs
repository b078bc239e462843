/*
 * Starts crash and analytics reporting for both mobile platforms, then wires two crash hooks: one
 * attaches the app's log to each outgoing crash report, and one reports through the app's error
 * tracker when a report can't be sent. The start event is logged last, after the services it
 * relies on have been started.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Prism.Ioc;
using Xamarin.Forms;
using CyleRia.Services;

namespace CyleRia.Helpers
{
    public static class AppCenterHelper
    {
        private const string AppCenterIOSSecret = "YOUR_APPCENTER_IOS_SECRET";
        private const string AppCenterAndroidSecret = "YOUR_APPCENTER_ANDROID_SECRET";
        
        public static void SetupAppCenter()
        {
            AppCenter.Start(
                $"ios={AppCenterIOSSecret};android={AppCenterAndroidSecret}",
                typeof(Analytics), typeof(Crashes));

            // Called once per crash report; when LogHelper yields no bytes, a short text
            // attachment is sent instead, so a report always carries exactly one attachment.
            Crashes.GetErrorAttachments = report =>
            {
                LogHelper.Debug("Get Error Attachments Started");
                var bytes = LogHelper.GetLogForCrashReport();
                if (bytes != null)
                {
                    return new[]
                    {
                        ErrorAttachmentLog.AttachmentWithBinary(bytes: bytes, filename: "logfile.log", contentType: "text/plain")
                    };
                }

                return new[]
                {
                    ErrorAttachmentLog.AttachmentWithText("Could not upload file", "error.txt")
                };
            };

            // Any exception from resolving or calling the tracker goes to Crashes.TrackError
            // instead, tagged with an empty-valued key naming this event.
            Crashes.FailedToSendErrorReport += async (sender, e) =>
            {
                LogHelper.Debug("Failed to Send Error Report");
                await Task.Delay(2000);
                try
                {
                    var errorTracker = (Xamarin.Forms.Application.Current as App)?.Container.Resolve(typeof(IErrorTracker)) as IErrorTracker;
                    errorTracker?.TrackError("FailedToSendErrorReport");
                }
                catch (Exception exception)
                {
                    Crashes.TrackError(exception, new System.Collections.Generic.Dictionary<string, string> { { "FailedToSendErrorReport", string.Empty } });
                }
            };
            
            Analytics.TrackEvent(ConstantHelper.StartApplicationEvent);
        }
    }
}
