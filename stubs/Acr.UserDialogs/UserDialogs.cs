// Stand-in for Acr.UserDialogs (not served here): only the members CyleRia calls.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Acr.UserDialogs
{
    /// <summary>
    /// The host's dialogs: each call is written to the console as "[dialog] ..." and kept in
    /// <see cref="Entries"/>. Alerts complete at once; a confirm takes the next answer from
    /// <see cref="ConfirmAnswers"/>, or OK when it is empty.
    /// </summary>
    public class UserDialogs : IUserDialogs
    {
        private static readonly List<DialogEntry> _entries = new List<DialogEntry>();

        public static IUserDialogs Instance { get; } = new UserDialogs();

        /// <summary>
        /// Answers for the coming confirms, in order (true = OK).
        /// </summary>
        public static ConcurrentQueue<bool> ConfirmAnswers { get; } = new ConcurrentQueue<bool>();

        /// <summary>
        /// A snapshot of every dialog call so far, oldest first.
        /// </summary>
        public static IReadOnlyList<DialogEntry> Entries
        {
            get
            {
                lock (_entries)
                {
                    return _entries.ToArray();
                }
            }
        }

        public static void ClearEntries()
        {
            lock (_entries)
            {
                _entries.Clear();
            }
        }

        public void Alert(string message)
        {
            Record(new DialogEntry("alert", message));
        }

        public Task AlertAsync(string message)
        {
            Alert(message);
            return Task.CompletedTask;
        }

        public Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null)
        {
            var answer = ConfirmAnswers.TryDequeue(out var queued) ? queued : true;
            Record(new DialogEntry("confirm", message, title, okText, cancelText, answer));
            return Task.FromResult(answer);
        }

        public void Toast(string message)
        {
            Record(new DialogEntry("toast", message));
        }

        public void ShowLoading(string title = null)
        {
            Record(new DialogEntry("loading", title));
        }

        public void HideLoading()
        {
            Record(new DialogEntry("hide-loading", null));
        }

        private static void Record(DialogEntry entry)
        {
            lock (_entries)
            {
                _entries.Add(entry);
                Console.Out.WriteLine("[dialog] " + entry);
            }
        }
    }
}
