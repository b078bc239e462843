// Stand-in for Microsoft.AppCenter.Crashes (not served here): only the members CyleRia calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.AppCenter.Crashes
{
    public delegate IEnumerable<ErrorAttachmentLog> GetErrorAttachmentsCallback(ErrorReport report);

    public delegate void FailedToSendErrorReportEventHandler(object sender, FailedToSendErrorReportEventArgs e);

    /// <summary>
    /// Records and prints each handled error; no report is sent, so FailedToSendErrorReport is
    /// never raised and GetErrorAttachments is only kept.
    /// </summary>
    public static class Crashes
    {
        private static readonly List<KeyValuePair<Exception, IDictionary<string, string>>> _errors =
            new List<KeyValuePair<Exception, IDictionary<string, string>>>();

        public static GetErrorAttachmentsCallback GetErrorAttachments { get; set; }

        public static event FailedToSendErrorReportEventHandler FailedToSendErrorReport
        {
            add { }
            remove { }
        }

        /// <summary>
        /// A snapshot of the tracked errors (exception, a copy of the properties), oldest first.
        /// </summary>
        public static IReadOnlyList<KeyValuePair<Exception, IDictionary<string, string>>> TrackedErrors
        {
            get
            {
                lock (_errors)
                {
                    return _errors.ToArray();
                }
            }
        }

        public static void TrackError(Exception exception, IDictionary<string, string> properties = null)
        {
            var copy = properties == null ? new Dictionary<string, string>() : new Dictionary<string, string>(properties);
            lock (_errors)
            {
                _errors.Add(new KeyValuePair<Exception, IDictionary<string, string>>(exception, copy));
            }

            Console.Out.WriteLine($"[crashes] {exception?.GetType().Name}: {exception?.Message}" + (copy.Count == 0 ? string.Empty : " {" + string.Join(", ", copy.Select(pair => pair.Key + "=" + pair.Value)) + "}"));
        }
    }

    public class ErrorReport
    {
    }

    public class FailedToSendErrorReportEventArgs : EventArgs
    {
    }

    public class ErrorAttachmentLog
    {
        private ErrorAttachmentLog(byte[] data, string fileName, string contentType)
        {
            Data = data;
            FileName = fileName;
            ContentType = contentType;
        }

        public byte[] Data { get; }

        public string FileName { get; }

        public string ContentType { get; }

        public static ErrorAttachmentLog AttachmentWithBinary(byte[] bytes, string filename, string contentType)
        {
            return new ErrorAttachmentLog(bytes, filename, contentType);
        }

        public static ErrorAttachmentLog AttachmentWithText(string text, string filename)
        {
            return new ErrorAttachmentLog(System.Text.Encoding.UTF8.GetBytes(text ?? string.Empty), filename, "text/plain");
        }
    }
}
