// Stand-in for Microsoft.AppCenter.Crashes (not served here): only the members CyleRia calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.AppCenter.Crashes
{
    public delegate IEnumerable<ErrorAttachmentLog> GetErrorAttachmentsCallback(ErrorReport report);

    public delegate void FailedToSendErrorReportEventHandler(object sender, FailedToSendErrorReportEventArgs e);

    /// <summary>
    /// Prints each handled error; no report is sent, so FailedToSendErrorReport is never raised
    /// and GetErrorAttachments is only kept.
    /// </summary>
    public static class Crashes
    {
        public static GetErrorAttachmentsCallback GetErrorAttachments { get; set; }

        public static event FailedToSendErrorReportEventHandler FailedToSendErrorReport
        {
            add { }
            remove { }
        }

        public static void TrackError(Exception exception, IDictionary<string, string> properties = null)
        {
            var copy = properties ?? new Dictionary<string, string>();
            Console.Out.WriteLine($"[crashes] {exception?.GetType().Name}: {exception?.Message}" + (copy.Count == 0 ? string.Empty : " {" + string.Join(", ", copy.Select(pair => pair.Key + "=" + pair.Value)) + "}"));
        }
    }

    public class ErrorReport
    {
    }

    public class FailedToSendErrorReportEventArgs : EventArgs
    {
    }

    /// <summary>
    /// A file sent with a report; no report is sent, so the content is not kept.
    /// </summary>
    public class ErrorAttachmentLog
    {
        public static ErrorAttachmentLog AttachmentWithBinary(byte[] bytes, string filename, string contentType)
        {
            return new ErrorAttachmentLog();
        }

        public static ErrorAttachmentLog AttachmentWithText(string text, string filename)
        {
            return new ErrorAttachmentLog();
        }
    }
}
