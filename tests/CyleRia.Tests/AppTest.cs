using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Acr.UserDialogs;
using CyleRia.AndroidHost;
using CyleRia.ApiServer;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Xamarin.Forms;
using Xunit;

namespace CyleRia.Tests
{
    /// <summary>
    /// Starts the app the way the README does: an ApiServer on a free local port, then the phone
    /// stand-in host with a fresh data folder; the test taps, types and reads through the pages.
    /// </summary>
    public abstract class AppTest : IDisposable
    {
        protected static readonly TimeSpan Timeout = TimeSpan.FromSeconds(40);

        protected readonly string DataDir = Path.Combine(Path.GetTempPath(), "cyleria-app-" + Guid.NewGuid().ToString("N"));
        protected readonly WebApplication Server;
        protected readonly ApiStore Store;
        protected readonly string ApiUrl;
        protected PhoneHost Host;
        protected readonly StringWriter Output = new SharedWriter();
        private readonly string _previousDataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");

        protected AppTest()
        {
            Server = ApiServerHost.Create("http://127.0.0.1:0");
            Server.StartAsync().GetAwaiter().GetResult();
            ApiUrl = Server.Urls.First();
            Store = Server.Services.GetRequiredService<ApiStore>();
            UserDialogs.ClearEntries();
        }

        protected void StartApp(bool tablet = false)
        {
            if (Host != null)
            {
                NoErrors();
            }

            Host = PhoneHost.Start(new HostOptions { ApiUrl = ApiUrl, DataDir = DataDir, Tablet = tablet, Output = Output });
            Settle();
        }

        /// <summary>
        /// Closes the app and starts it again on the same data folder and server.
        /// </summary>
        protected void Restart(bool tablet = false)
        {
            Host.Dispose();
            StartApp(tablet);
        }

        protected void Settle()
        {
            Assert.True(Host.WaitIdle(Timeout), "The app did not settle:\n" + Output);
            NoErrors();
        }

        /// <summary>
        /// Fails the test when an exception reached the app's main loop (the phone would only log it).
        /// </summary>
        private void NoErrors()
        {
            Assert.True(Host.Errors.Count == 0, "The app threw:\n" + string.Join("\n", Host.Errors) + "\n" + Output);
        }

        /// <summary>
        /// Waits until the page the user sees is bound to TViewModel and returns that view model.
        /// </summary>
        protected TViewModel Shown<TViewModel>() where TViewModel : class
        {
            Assert.True(Host.WaitUntil(() => Host.CurrentPage?.BindingContext is TViewModel, Timeout),
                $"{typeof(TViewModel).Name} was not shown; shown: {Host.CurrentPage?.GetType().Name}\n{Output}");
            Settle();
            return (TViewModel)Host.Invoke(() => Host.CurrentPage.BindingContext);
        }

        /// <summary>
        /// Waits until a text on the shown page contains the given text.
        /// </summary>
        protected void Sees(string text)
        {
            Assert.True(Host.WaitUntil(() => Host.Texts().Any(t => t.Contains(text)), Timeout),
                $"\"{text}\" not shown on {Host.CurrentPage?.GetType().Name}: {string.Join(" | ", Host.Texts())}\n{Output}");
        }

        protected void Tap(string text)
        {
            Host.Tap(text);
            Settle();
        }

        protected void Type(string field, string text) => Host.Type(field, text);

        protected IReadOnlyList<string> Texts => Host.Texts();

        /// <summary>
        /// Runs a command of the shown page's view model on the main loop, for list rows the host
        /// cannot reach.
        /// </summary>
        protected void Run(Func<object, System.Windows.Input.ICommand> command, object parameter = null)
        {
            Host.Invoke(() => command(Host.CurrentPage.BindingContext).Execute(parameter));
            Settle();
        }

        protected IEnumerable<string> Dialogs(string kind) => UserDialogs.Entries.Where(e => e.Kind == kind).Select(e => e.Message);

        /// <summary>
        /// A user the server knows, registered today (so in the user trial).
        /// </summary>
        protected void AddUser(string username, string password)
        {
            lock (Store.Lock)
            {
                Store.Data.Users.Add(new UserRecord
                {
                    Username = username, Password = password, DisplayName = username, Email = username + "@mail.example",
                    FirstName = "First", LastName = "Last", Registered = DateTime.UtcNow
                });
            }
        }

        /// <summary>
        /// The host's threads write it while the test reads it.
        /// </summary>
        private sealed class SharedWriter : StringWriter
        {
            public override void Write(char value)
            {
                lock (this) base.Write(value);
            }

            public override void Write(string value)
            {
                lock (this) base.Write(value);
            }

            public override void Write(char[] buffer, int index, int count)
            {
                lock (this) base.Write(buffer, index, count);
            }

            public override string ToString()
            {
                lock (this) return base.ToString();
            }
        }

        public void Dispose()
        {
            // The user leaves a settled app: no request of this app's is cut off by the server's stop.
            Host?.WaitIdle(Timeout);
            Host?.Dispose();
            Server.StopAsync().GetAwaiter().GetResult();
            ((IDisposable)Server).Dispose();
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", _previousDataHome);
            try { Directory.Delete(DataDir, true); } catch (IOException) { }
            if (Host != null)
            {
                NoErrors();
            }
        }
    }
}
