// Stands in for the Android phone and the app's Android head (MainActivity): starts the app on a main loop and lets a person or a test use it.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using Acr.UserDialogs;
using CyleRia.Controls.VideoControl;
using CyleRia.Helpers;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace CyleRia.AndroidHost
{
    /// <summary>
    /// The phone: a main loop thread with the Xamarin.Forms platform on it, the app loaded as
    /// MainActivity loads it, and a finger (Tap, Type, Back). One at a time per process; Dispose
    /// resets what Forms keeps in statics so the next one starts fresh.
    /// </summary>
    public sealed class PhoneHost : IDisposable
    {
        private static readonly object StartGate = new object();
        private static PhoneHost _running;

        private static readonly TimeSpan InvokeTimeout = TimeSpan.FromSeconds(60);

        private readonly PhoneConsole _console;
        private readonly VisualTree _tree;
        private readonly List<Exception> _errors = new List<Exception>();
        private readonly List<string> _alerts = new List<string>();
        private readonly ManualResetEventSlim _exited = new ManualResetEventSlim();
        private readonly Stopwatch _clock = Stopwatch.StartNew();
        private readonly Size _screen;
        private MainLoop _loop;
        private App _app;
        private List<object> _shownKey = new List<object>();
        private List<Page> _shownChain = new List<Page>();
        private Page _pendingPrint;
        private long _pendingSince;
        private bool _settleTimerRunning;
        private int _dialogsEchoed;
        private bool _disposed;
        private bool _asleep;
        private List<MenuItem> _contextActions = new List<MenuItem>();

        private PhoneHost(HostOptions options)
        {
            Options = options;
            _console = new PhoneConsole(options.Output);
            _tree = new VisualTree((exception, what) => OnLoopError(exception, what));
            _screen = options.Tablet ? new Size(1024, 768) : new Size(360, 640);
        }

        public HostOptions Options { get; }

        /// <summary>
        /// The application (touch it on the loop: through Invoke).
        /// </summary>
        public App App => _app;

        /// <summary>
        /// Screen size in dp: 360x640 phone, 1024x768 tablet.
        /// </summary>
        public Size ScreenSize => _screen;

        /// <summary>
        /// Exceptions that reached the main loop (or an unobserved task) unhandled, oldest first.
        /// On the phone MainActivity logs them and the app goes on; so does the host.
        /// </summary>
        public IReadOnlyList<Exception> Errors
        {
            get
            {
                lock (_errors)
                {
                    return _errors.ToArray();
                }
            }
        }

        /// <summary>
        /// The messages of the page alerts (Page.DisplayAlert) shown so far, oldest first. The
        /// user closes each at once with its cancel button.
        /// </summary>
        public IReadOnlyList<string> Alerts
        {
            get
            {
                lock (_alerts)
                {
                    return _alerts.ToArray();
                }
            }
        }

        /// <summary>
        /// Set once the app asked to quit (Device's QuitApplication).
        /// </summary>
        public WaitHandle Exited => _exited.WaitHandle;

        /// <summary>
        /// Points the app at the ApiServer, makes the data folder, starts the main loop and
        /// creates the app on it as MainActivity.OnCreate does. Returns once the app's constructor
        /// has run (its first page is then on the way).
        /// </summary>
        public static PhoneHost Start(HostOptions options = null)
        {
            options = options ?? new HostOptions();

            lock (StartGate)
            {
                if (_running != null)
                {
                    throw new InvalidOperationException("A PhoneHost is already running in this process; dispose it first.");
                }

                var host = new PhoneHost(options);
                _running = host;

                try
                {
                    host.Boot();
                }
                catch
                {
                    host.Dispose();
                    throw;
                }

                return host;
            }
        }

        /// <summary>
        /// The addresses ConstantHelper gives the app's API, support desk and media, pointed at one
        /// ApiServer.
        /// </summary>
        public static void PointServersAt(string apiUrl)
        {
            var url = (string.IsNullOrWhiteSpace(apiUrl) ? HostOptions.DefaultApiUrl : apiUrl.Trim()).TrimEnd('/');
            ConstantHelper.BaseApiUrl = url;
            ConstantHelper.BaseZendeskUrl = url;
            ConstantHelper.BaseImageUrl = url + "/media/Protected/";
            ConstantHelper.BaseProgramImageUrl = url + "/api-images";
            ConstantHelper.YogaForBeginnersVideoUrl = url + "/media/video/styles-of-yoga.mp4";
        }

        private void Boot()
        {
            var dataDir = Path.GetFullPath(Options.DataDir);
            Directory.CreateDirectory(dataDir);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", dataDir);
            PointServersAt(Options.ApiUrl);

            HttpActivity.EnsureListening();
            UserDialogs.ClearEntries();
            _dialogsEchoed = 0;

            _console.WriteLine("[host] " + (Options.Tablet ? "tablet" : "phone") + " " + _screen.Width + "x" + _screen.Height + ", api " + ConstantHelper.BaseApiUrl + ", data " + dataDir);

            AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;
            TaskScheduler.UnobservedTaskException += OnUnobservedTaskException;

            _loop = new MainLoop(OnLoopError);
            _loop.Idle += OnIdle;
            _loop.Start("android-main");

            Invoke(() =>
            {
                // Forms.Init: the platform.
                Device.PlatformServices = new PlatformServices(_loop, _console, Quit);
                Device.Info = new ScreenDeviceInfo(_screen, Options.Tablet ? 2 : 3);
                Device.SetIdiom(Options.Tablet ? TargetIdiom.Tablet : TargetIdiom.Phone);
                DependencyService.RegisterSingleton<ISystemResourcesProvider>(new SystemResourcesProvider());
                Ticker.SetDefault(null);
                MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, OnPageAlert);

                // MainActivity.OnCreate.
                AppCenterHelper.SetupAppCenter();
                _app = new App(new PlatformInitializer(_console));

                // Renderers are made for what is added to the shown pages.
                _app.DescendantAdded += (sender, e) =>
                {
                    VisualTree.MarkRendered(e.Element);
                    if (e.Element is VideoPlayer player)
                    {
                        VideoPlayerRenderer.Attach(player, _console);
                    }
                };
            });

            // FormsAppCompatActivity.OnStart, after OnCreate.
            _loop.Post(() => _app.SendStart());
        }

        /// <summary>
        /// Runs the function on the main loop and waits for it; its exception is thrown here.
        /// </summary>
        public T Invoke<T>(Func<T> func)
        {
            return Invoke(func, true);
        }

        public void Invoke(Action action)
        {
            Invoke(action, true);
        }

        /// <summary>
        /// Evaluates the condition on the main loop until it holds (true) or the time is up (false).
        /// </summary>
        public bool WaitUntil(Func<bool> condition, TimeSpan timeout)
        {
            ThrowIfOnLoop();
            var watch = Stopwatch.StartNew();

            while (true)
            {
                if (Invoke(condition, false))
                {
                    return true;
                }

                if (watch.Elapsed >= timeout)
                {
                    return false;
                }

                Thread.Sleep(20);
            }
        }

        /// <summary>
        /// Waits until the app has settled: nothing queued on the main loop for a moment, no HTTP
        /// request in flight, and the shown page printed.
        /// </summary>
        public bool WaitIdle(TimeSpan timeout)
        {
            ThrowIfOnLoop();
            var watch = Stopwatch.StartNew();

            while (watch.Elapsed < timeout)
            {
                if (_loop.Pending == 0 && HttpActivity.InFlight == 0 && _loop.QuietMilliseconds >= 200 && Volatile.Read(ref _pendingPrint) == null)
                {
                    return true;
                }

                Thread.Sleep(20);
            }

            return false;
        }

        /// <summary>
        /// The page the user sees: the top popup, else (through a modal, a menu's Detail, or the
        /// menu itself while it is open, and NavigationPages) the innermost page.
        /// </summary>
        public Page CurrentPage => Invoke(() => ShownPage(), false);

        /// <summary>
        /// The texts shown on the page (default: CurrentPage), in visual-tree order, invisible ones
        /// skipped.
        /// </summary>
        public IReadOnlyList<string> Texts(Page page = null)
        {
            return Invoke(() => _tree.Texts(page ?? ShownPage()), false);
        }

        /// <summary>
        /// The visible elements of the page (default: CurrentPage), in visual-tree order, with the
        /// rows of lists made from their templates.
        /// </summary>
        public IReadOnlyList<Element> Elements(Page page = null)
        {
            return Invoke(() => _tree.Walk(page ?? ShownPage()), false);
        }

        /// <summary>
        /// Taps what shows the text (exactly, else ignoring case and outer blanks): a button, a
        /// toolbar item, a view with a tap gesture (the element or the nearest ancestor having
        /// one), a list row or a CollectionView item. Throws when nothing shown matches or handles
        /// the tap.
        /// </summary>
        public void Tap(string text)
        {
            Invoke(() => TapOnLoop(text));
        }

        /// <summary>
        /// Types the text into the Entry/Editor named by its placeholder, AutomationId or x:Name
        /// (or following a label with that text).
        /// </summary>
        public void Type(string field, string text)
        {
            Invoke(() => TypeOnLoop(field, text));
        }

        /// <summary>
        /// A long press on what shows the text (or picture): the long-press effect's command of the
        /// element or its nearest ancestor having one, else the list row's context actions are
        /// listed, and the next tap may pick one.
        /// </summary>
        public void Hold(string text)
        {
            Invoke(() => HoldOnLoop(text));
        }

        /// <summary>
        /// A finger's scroll to the end of the shown lists: their rows past the screen appear
        /// (ItemAppearing).
        /// </summary>
        public void Scroll()
        {
            Invoke(() =>
            {
                FlushPendingPrint();
                _console.WriteLine("> scroll");

                foreach (var cell in _tree.Walk(ShownPage()).OfType<Cell>())
                {
                    if (_tree.TryGetRow(cell, out var listView, out _, out _))
                    {
                        ((IListViewController)listView).SendCellAppearing(cell);
                    }
                }
            });
        }

        /// <summary>
        /// Flips the Switch or CheckBox (or the tapped box drawn as one) that follows the label
        /// showing the text.
        /// </summary>
        public void Toggle(string text)
        {
            Invoke(() =>
            {
                FlushPendingPrint();
                _console.WriteLine("> toggle " + text);

                var page = ShownPage();
                var elements = _tree.Walk(page);
                var labelIndex = elements.FindIndex(e => e is Label label && string.Equals(NativeSize.LabelText(label)?.Trim(), text.Trim(), StringComparison.OrdinalIgnoreCase));
                var target = labelIndex < 0 ? null : elements.Skip(labelIndex + 1).FirstOrDefault(e => e is Xamarin.Forms.Switch || e is CheckBox || (e is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().Any()));

                switch (target)
                {
                    case Xamarin.Forms.Switch toggle:
                        toggle.IsToggled = !toggle.IsToggled;
                        break;
                    case CheckBox checkBox:
                        checkBox.IsChecked = !checkBox.IsChecked;
                        break;
                    case View box when TapAction(box, new List<string>()) is Action tap:
                        tap();
                        break;
                    default:
                        throw new InvalidOperationException("No switch after \"" + text + "\" on " + page?.GetType().Name + ".");
                }
            });
        }

        /// <summary>
        /// The phone's connection: none, or the Internet over Wi-Fi or cellular.
        /// </summary>
        public void Network(NetworkAccess access, params ConnectionProfile[] profiles)
        {
            Invoke(() =>
            {
                FlushPendingPrint();
                _console.WriteLine("> network " + (access == NetworkAccess.Internet ? string.Join(", ", profiles).ToLowerInvariant() : "off"));
                Connectivity.SetState(access, profiles);
            });
        }

        /// <summary>
        /// The answer the user gives the next confirm dialog.
        /// </summary>
        public void Confirm(bool answer)
        {
            _console.WriteLine("> confirm " + (answer ? "yes" : "no"));
            UserDialogs.ConfirmAnswers.Enqueue(answer);
        }

        /// <summary>
        /// The video on the shown page plays to its end.
        /// </summary>
        public void EndPlayback()
        {
            Invoke(() =>
            {
                FlushPendingPrint();
                var player = _tree.Walk(ShownPage()).OfType<VideoPlayer>().FirstOrDefault();
                if (player == null)
                {
                    throw new InvalidOperationException("No video player on " + ShownPage()?.GetType().Name + ".");
                }

                VideoPlayerRenderer.End(player, _console);
            });
        }

        /// <summary>
        /// The hardware back button, as MainActivity.OnBackPressed: App.GoBack() decides; then the
        /// top popup takes it (closing unless it handles it), else the open menu closes, else the
        /// main page; when nobody handles it the activity closes and the app goes to sleep.
        /// </summary>
        public void Back()
        {
            Invoke(() =>
            {
                FlushPendingPrint();
                _console.WriteLine("> back");

                if (!_app.GoBack())
                {
                    return;
                }

                var popups = PopupNavigation.Instance.PopupStack;
                if (popups.Count > 0)
                {
                    if (!popups[popups.Count - 1].SendBackButtonPressed())
                    {
                        PopupNavigation.Instance.PopAsync();
                    }

                    return;
                }

                if (_app.MainPage is MasterDetailPage menu && menu.IsPresented && !((IMasterDetailPageController)menu).ShouldShowSplitMode)
                {
                    menu.IsPresented = false;
                    return;
                }

                if (_app.MainPage != null && _app.MainPage.SendBackButtonPressed())
                {
                    return;
                }

                _console.WriteLine("[host] back at the root: the activity closes, the app sleeps");
                _asleep = true;
                _app.SendSleep();
            });
        }

        /// <summary>
        /// Opens the menu (the navigation drawer's button).
        /// </summary>
        public void OpenMenu()
        {
            Invoke(() =>
            {
                FlushPendingPrint();
                _console.WriteLine("> menu");

                if (!(_app.MainPage is MasterDetailPage masterDetailPage))
                {
                    throw new InvalidOperationException("The shown page has no menu.");
                }

                masterDetailPage.IsPresented = true;
            });
        }

        /// <summary>
        /// The app leaves the screen (Android's OnPause/OnStop).
        /// </summary>
        public void Sleep()
        {
            Invoke(() =>
            {
                FlushPendingPrint();
                _console.WriteLine("> sleep");
                _asleep = true;
                _app.SendSleep();
            });
        }

        /// <summary>
        /// The app comes back (Android's OnRestart/OnStart).
        /// </summary>
        public void Resume()
        {
            Invoke(() =>
            {
                FlushPendingPrint();
                _console.WriteLine("> resume");
                _asleep = false;
                _app.SendResume();
            });
        }

        /// <summary>
        /// Prints the shown page and its texts now.
        /// </summary>
        public void PrintCurrentPage()
        {
            Invoke(() => PrintPage(ShownPage()), false);
        }

        /// <summary>
        /// Stops the loop and resets Forms' statics (Application.Current, the ticker, the popup
        /// stack, queued confirm answers, connectivity) so another PhoneHost can start.
        /// </summary>
        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }

            _disposed = true;

            if (_loop != null && !_loop.IsStopped && !_loop.IsLoopThread)
            {
                try
                {
                    Invoke(() =>
                    {
                        // The activity stops before the process ends: the app goes to sleep (its
                        // connectivity tracking stops).
                        if (!_asleep && _app != null)
                        {
                            _app.SendSleep();
                        }

                        while (PopupNavigation.Instance.PopupStack.Count > 0)
                        {
                            PopupNavigation.Instance.PopAsync(false);
                        }

                        foreach (var page in Enumerable.Reverse(_shownChain))
                        {
                            page.SendDisappearing();
                        }

                        if (Connectivity.NetworkAccess != NetworkAccess.Internet || !Connectivity.ConnectionProfiles.SequenceEqual(new[] { ConnectionProfile.WiFi }))
                        {
                            Connectivity.SetState(NetworkAccess.Internet, ConnectionProfile.WiFi);
                        }
                    }, false);
                }
                catch (Exception exception)
                {
                    _console.WriteLine("[host] while closing: " + exception.Message);
                }
            }

            _loop?.Stop();
            _loop?.Join(TimeSpan.FromSeconds(10));

            AppDomain.CurrentDomain.UnhandledException -= OnUnhandledException;
            TaskScheduler.UnobservedTaskException -= OnUnobservedTaskException;

            MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName);
            Application.Current = null;
            Ticker.SetDefault(null);

            while (UserDialogs.ConfirmAnswers.TryDequeue(out _))
            {
            }

            _exited.Set();

            lock (StartGate)
            {
                if (_running == this)
                {
                    _running = null;
                }
            }
        }

        private void Invoke(Action action, bool activity)
        {
            Invoke<object>(() =>
            {
                action();
                return null;
            }, activity);
        }

        private T Invoke<T>(Func<T> func, bool activity)
        {
            if (_loop.IsLoopThread)
            {
                return func();
            }

            T result = default(T);
            Exception error = null;

            using (var done = new ManualResetEventSlim())
            {
                var posted = _loop.Post(() =>
                {
                    try
                    {
                        result = func();
                    }
                    catch (Exception exception)
                    {
                        error = exception;
                    }
                    finally
                    {
                        done.Set();
                    }
                }, activity);

                if (!posted)
                {
                    throw new ObjectDisposedException(nameof(PhoneHost), "The main loop has stopped.");
                }

                if (!done.Wait(InvokeTimeout))
                {
                    throw new TimeoutException("The main loop did not run the call within " + InvokeTimeout.TotalSeconds + " s.");
                }
            }

            if (error != null)
            {
                ExceptionDispatchInfo.Capture(error).Throw();
            }

            return result;
        }

        private void ThrowIfOnLoop()
        {
            if (_loop.IsLoopThread)
            {
                throw new InvalidOperationException("Waiting on the main loop thread would block it.");
            }
        }

        private void Quit()
        {
            _exited.Set();
        }

        private Page ShownPage()
        {
            var popups = PopupNavigation.Instance.PopupStack;
            if (popups.Count > 0)
            {
                return popups[popups.Count - 1];
            }

            var chain = PageChain(true);
            return chain.Count == 0 ? null : chain[chain.Count - 1];
        }

        /// <summary>
        /// The pages drawn for the main page, outermost first. With onlyFront, the way to the page
        /// in front (the open menu, else the Detail); otherwise a menu's Master and Detail are both
        /// drawn, as Android attaches both.
        /// </summary>
        private List<Page> PageChain(bool onlyFront)
        {
            var chain = new List<Page>();
            var root = _app?.MainPage;

            if (root == null)
            {
                return chain;
            }

            var modals = root.Navigation.ModalStack;
            Add(modals.Count > 0 ? modals[modals.Count - 1] : root);
            return chain;

            void Add(Page page)
            {
                if (page == null)
                {
                    return;
                }

                chain.Add(page);

                switch (page)
                {
                    case MasterDetailPage masterDetailPage:
                        if (onlyFront)
                        {
                            Add(masterDetailPage.IsPresented && masterDetailPage.Master != null ? masterDetailPage.Master : masterDetailPage.Detail);
                        }
                        else
                        {
                            Add(masterDetailPage.Master);
                            Add(masterDetailPage.Detail);
                        }

                        break;
                    case NavigationPage navigationPage:
                        Add(navigationPage.CurrentPage);
                        break;
                    case TabbedPage tabbedPage:
                        Add(tabbedPage.CurrentPage);
                        break;
                    case CarouselPage carouselPage:
                        Add(carouselPage.CurrentPage);
                        break;
                }
            }
        }

        private List<object> ShownKey()
        {
            var key = new List<object>();
            key.AddRange(PageChain(false));

            if (_app?.MainPage is MasterDetailPage masterDetailPage && masterDetailPage.IsPresented)
            {
                key.Add("menu open");
            }

            key.AddRange(PopupNavigation.Instance.PopupStack);
            return key;
        }

        /// <summary>
        /// After each busy stretch of the loop: when the shown pages changed, lay them out at the
        /// screen size and send Appearing/Disappearing as Android's renderers do; print the page
        /// once it settled.
        /// </summary>
        private void OnIdle()
        {
            EchoDialogs();

            if (_app == null)
            {
                return;
            }

            var key = ShownKey();

            if (!key.SequenceEqual(_shownKey, ReferenceComparer.Instance))
            {
                if (_pendingPrint != null)
                {
                    PrintPage(_pendingPrint);
                }

                var chain = PageChain(false);
                var old = _shownChain;
                _shownKey = key;
                _shownChain = chain;

                foreach (var page in chain.Concat(PopupNavigation.Instance.PopupStack))
                {
                    VisualTree.MarkRendered(page);
                }

                LayOut(chain);

                foreach (var page in Enumerable.Reverse(old).Where(p => !chain.Contains(p)))
                {
                    page.SendDisappearing();
                }

                foreach (var page in chain.Where(p => !old.Contains(p)))
                {
                    page.SendAppearing();
                }

                Volatile.Write(ref _pendingPrint, ShownPage());
                _pendingSince = _clock.ElapsedMilliseconds;

                if (!_settleTimerRunning)
                {
                    _settleTimerRunning = true;
                    _loop.StartTimer(TimeSpan.FromMilliseconds(50), () =>
                    {
                        _settleTimerRunning = _pendingPrint != null;
                        return _settleTimerRunning;
                    });
                }

                return;
            }

            if (_pendingPrint != null && Settled())
            {
                var page = _pendingPrint;
                Volatile.Write(ref _pendingPrint, null);
                PrintPage(page);
            }
        }

        private bool Settled()
        {
            var since = _clock.ElapsedMilliseconds - _pendingSince;

            if (since >= 4000)
            {
                return true;
            }

            return since >= 150 && _loop.Pending == 0 && HttpActivity.InFlight == 0 && _loop.QuietMilliseconds >= 150;
        }

        private void LayOut(List<Page> chain)
        {
            var screen = new Rectangle(0, 0, _screen.Width, _screen.Height);

            foreach (var masterDetailPage in chain.OfType<MasterDetailPage>())
            {
                var controller = (IMasterDetailPageController)masterDetailPage;
                var masterWidth = Math.Min(_screen.Width - 56, 320);

                controller.MasterBounds = new Rectangle(0, 0, masterWidth, _screen.Height);
                controller.DetailBounds = controller.ShouldShowSplitMode
                    ? new Rectangle(masterWidth, 0, _screen.Width - masterWidth, _screen.Height)
                    : screen;
            }

            if (chain.Count > 0)
            {
                chain[0].Layout(screen);
            }

            foreach (var page in chain)
            {
                page.ForceLayout();
            }

            foreach (var popup in PopupNavigation.Instance.PopupStack)
            {
                popup.Layout(screen);
                popup.ForceLayout();
            }
        }

        private void PrintPage(Page page)
        {
            if (!Options.PrintPages || page == null)
            {
                return;
            }

            var lines = new List<string> { "== " + page.GetType().Name + " \"" + page.Title + "\"" };

            try
            {
                foreach (var text in _tree.Texts(page))
                {
                    lines.Add("  " + text.Replace("\r\n", " ").Replace('\n', ' '));
                }
            }
            catch (Exception exception)
            {
                OnLoopError(exception, "reading the texts of " + page.GetType().Name);
            }

            _console.WriteLine(string.Join(Environment.NewLine, lines));
        }

        /// <summary>
        /// The dialog stand-in prints to the console; into another output the host copies them.
        /// </summary>
        private void EchoDialogs()
        {
            if (ReferenceEquals(_console.Output, Console.Out))
            {
                return;
            }

            var entries = UserDialogs.Entries;

            for (; _dialogsEchoed < entries.Count; _dialogsEchoed++)
            {
                _console.WriteLine("[dialog] " + entries[_dialogsEchoed]);
            }
        }

        /// <summary>
        /// The screen the user acts on is printed before the action.
        /// </summary>
        private void FlushPendingPrint()
        {
            var page = _pendingPrint;
            if (page != null)
            {
                Volatile.Write(ref _pendingPrint, null);
                PrintPage(page);
            }
        }

        private void TapOnLoop(string text)
        {
            FlushPendingPrint();
            _console.WriteLine("> tap " + text);

            var contextAction = _contextActions.FirstOrDefault(a => string.Equals(a.Text?.Trim(), text.Trim(), StringComparison.OrdinalIgnoreCase));
            _contextActions = new List<MenuItem>();
            if (contextAction != null)
            {
                ((IMenuItemController)contextAction).Activate();
                return;
            }

            var page = ShownPage();
            var matches = Matches(page, text);
            var reasons = new List<string>();

            foreach (var match in matches)
            {
                var action = TapAction(match, reasons);
                if (action != null)
                {
                    action();
                    return;
                }
            }

            throw new InvalidOperationException("\"" + text + "\" is shown on " + page?.GetType().Name + " but a tap on it does nothing" + (reasons.Count > 0 ? " (" + string.Join("; ", reasons.Distinct()) + ")" : string.Empty) + ".");
        }

        /// <summary>
        /// What shows the text (exactly, else ignoring case and outer blanks), else the pictures
        /// named so (their file, AutomationId or x:Name).
        /// </summary>
        private List<Element> Matches(Page page, string text)
        {
            var elements = _tree.Walk(page);
            var matches = elements.Where(e => VisualTree.TapTexts(e).Any(t => t == text)).ToList();

            if (matches.Count == 0)
            {
                matches = elements.Where(e => VisualTree.TapTexts(e).Any(t => t != null && string.Equals(t.Trim(), text.Trim(), StringComparison.OrdinalIgnoreCase))).ToList();
            }

            if (matches.Count == 0)
            {
                matches = elements.Where(e => PictureNames(e).Any(n => string.Equals(n, text.Trim(), StringComparison.OrdinalIgnoreCase))).ToList();
            }

            if (matches.Count == 0)
            {
                throw new InvalidOperationException("Nothing shows \"" + text + "\" on " + page?.GetType().Name + ". Shown: " + string.Join(" | ", _tree.Texts(page)) +
                    ". Pictures: " + string.Join(" | ", elements.Select(e => PictureNames(e).FirstOrDefault()).Where(n => n != null).Distinct()));
            }

            return matches;
        }

        /// <summary>
        /// The names a picture goes by: its source's file name (with and without its extension),
        /// its AutomationId and x:Name.
        /// </summary>
        private static IEnumerable<string> PictureNames(Element element)
        {
            ImageSource source;
            switch (element)
            {
                case Image image:
                    source = image.Source;
                    break;
                case ImageButton imageButton:
                    source = imageButton.Source;
                    break;
                default:
                    yield break;
            }

            var file = source is FileImageSource fileSource ? fileSource.File : source is UriImageSource uriSource ? uriSource.Uri?.AbsolutePath : null;
            if (!string.IsNullOrEmpty(file))
            {
                yield return Path.GetFileName(file);
                yield return Path.GetFileNameWithoutExtension(file);
            }

            if (!string.IsNullOrEmpty(element.AutomationId))
            {
                yield return element.AutomationId;
            }

            if (!string.IsNullOrEmpty(element.StyleId))
            {
                yield return element.StyleId;
            }
        }

        private void HoldOnLoop(string text)
        {
            FlushPendingPrint();
            _console.WriteLine("> hold " + text);
            _contextActions = new List<MenuItem>();

            var page = ShownPage();

            foreach (var match in Matches(page, text))
            {
                for (var current = match; current != null && !(current is Page); current = current.Parent)
                {
                    if (current is View view && view.Effects.OfType<CyleRia.Effects.LongPressedEffect>().Any() && CyleRia.Effects.LongPressedEffect.GetLongPressCommand(view) is System.Windows.Input.ICommand longPress)
                    {
                        longPress.Execute(CyleRia.Effects.LongPressedEffect.GetLongPressCommandParameter(view));
                        return;
                    }

                    if (current is Cell cell && cell.ContextActions.Count > 0)
                    {
                        _contextActions = cell.ContextActions.ToList();
                        _console.WriteLine("[host] actions: " + string.Join(" | ", _contextActions.Select(a => a.Text)));
                        return;
                    }
                }
            }

            throw new InvalidOperationException("\"" + text + "\" is shown on " + page?.GetType().Name + " but a long press on it does nothing.");
        }

        /// <summary>
        /// What Android does with a tap on the element: the element or its nearest ancestor that
        /// takes taps handles it.
        /// </summary>
        private Action TapAction(Element element, List<string> reasons)
        {
            if (element is MenuItem menuItem)
            {
                if (!menuItem.IsEnabled)
                {
                    reasons.Add("toolbar item disabled");
                    return null;
                }

                return () => ((IMenuItemController)menuItem).Activate();
            }

            if (element is Span span)
            {
                var spanTap = span.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault(t => t.NumberOfTapsRequired <= 1);
                var label = span.Parent?.Parent as Label;

                if (spanTap != null && label != null)
                {
                    return () => spanTap.SendTapped(label);
                }

                element = label;
            }

            for (var current = element; current != null && !(current is Page); current = current.Parent)
            {
                if (current is VisualElement visual && !visual.IsEnabled && (current is Button || current is ImageButton || current is InputView || HasTapGesture(visual)))
                {
                    reasons.Add(current.GetType().Name + " disabled");
                    return null;
                }

                if (current is Button button)
                {
                    return () => button.SendClicked();
                }

                if (current is ImageButton imageButton)
                {
                    return () => imageButton.SendClicked();
                }

                if (current is InputView input)
                {
                    return () => SetFocused(input, true);
                }

                if (current is View view)
                {
                    // The Android head's long-press effect: a click runs its ClickCommand.
                    if (view.Effects.OfType<CyleRia.Effects.LongPressedEffect>().Any() && CyleRia.Effects.LongPressedEffect.GetClickCommand(view) is System.Windows.Input.ICommand clickCommand)
                    {
                        return () => clickCommand.Execute(CyleRia.Effects.LongPressedEffect.GetClickCommandParameter(view));
                    }

                    // Android's tap handler fires every single-tap recognizer of the view.
                    var taps = view.GestureRecognizers.OfType<TapGestureRecognizer>().Where(t => t.NumberOfTapsRequired <= 1).ToList();
                    if (taps.Count > 0)
                    {
                        return () => taps.ForEach(t => t.SendTapped(view));
                    }

                    var click = view.GestureRecognizers.OfType<ClickGestureRecognizer>().FirstOrDefault();
                    if (click != null)
                    {
                        return () => click.SendClicked(view, ButtonsMask.Primary);
                    }
                }

                if (current is Cell cell && _tree.TryGetRow(cell, out var listView, out var group, out var index))
                {
                    if (!listView.IsEnabled)
                    {
                        reasons.Add("list disabled");
                        return null;
                    }

                    var controller = (IListViewController)listView;
                    return group < 0 ? (Action)(() => controller.NotifyRowTapped(index, cell)) : () => controller.NotifyRowTapped(group, index, cell);
                }

                if (_tree.TryGetItem(current, out var itemsView, out var item) && item != null)
                {
                    if (itemsView is SelectableItemsView selectable && selectable.SelectionMode != SelectionMode.None && selectable.IsEnabled)
                    {
                        return () =>
                        {
                            if (selectable.SelectionMode == SelectionMode.Single)
                            {
                                selectable.SelectedItem = item;
                            }
                            else if (selectable.SelectedItems.Contains(item))
                            {
                                selectable.SelectedItems.Remove(item);
                            }
                            else
                            {
                                selectable.SelectedItems.Add(item);
                            }
                        };
                    }

                    reasons.Add("list item not selectable");
                    return null;
                }
            }

            return null;
        }

        private static bool HasTapGesture(VisualElement visual)
        {
            return visual is View view && view.GestureRecognizers.Any(g => g is TapGestureRecognizer || g is ClickGestureRecognizer);
        }

        private void TypeOnLoop(string field, string text)
        {
            FlushPendingPrint();
            _console.WriteLine("> type " + field + " " + text);

            var page = ShownPage();
            var elements = _tree.Walk(page);
            var inputs = elements.OfType<InputView>().ToList();

            bool Same(string a)
            {
                return a != null && string.Equals(Squeeze(a), Squeeze(field), StringComparison.OrdinalIgnoreCase);
            }

            var target = inputs.FirstOrDefault(i => Same(Placeholder(i)) || Same(i.AutomationId) || Same(i.StyleId));

            if (target == null)
            {
                // The field after a label that names it.
                var labelIndex = elements.FindIndex(e => e is Label label && Same(NativeSize.LabelText(label)));
                if (labelIndex >= 0)
                {
                    target = elements.Skip(labelIndex + 1).OfType<InputView>().FirstOrDefault();
                }
            }

            if (target == null)
            {
                throw new InvalidOperationException("No field \"" + field + "\" on " + page?.GetType().Name + ". Fields: " + string.Join(" | ", inputs.Select(i => Placeholder(i) ?? i.StyleId ?? i.AutomationId ?? i.GetType().Name)));
            }

            if (!target.IsEnabled || target.IsReadOnly)
            {
                throw new InvalidOperationException("The field \"" + field + "\" does not take input (disabled or read-only).");
            }

            SetFocused(target, true);

            switch (target)
            {
                case Entry entry:
                    entry.Text = text;
                    break;
                case Editor editor:
                    editor.Text = text;
                    break;
                case SearchBar searchBar:
                    searchBar.Text = text;
                    break;
                default:
                    target.Text = text;
                    break;
            }

            // The finger moves on: the field loses focus (an Entry completes first, as on Done).
            (target as Entry)?.SendCompleted();
            SetFocused(target, false);
        }

        /// <summary>
        /// What the Android renderer reports when its native view gains or loses focus.
        /// </summary>
        private static void SetFocused(VisualElement element, bool focused)
        {
            ((IVisualElementController)element).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, focused);
        }

        /// <summary>
        /// Without blanks: "User Name" names the field "Username" too.
        /// </summary>
        private static string Squeeze(string text)
        {
            return string.Concat(text.Where(c => !char.IsWhiteSpace(c)));
        }

        private static string Placeholder(InputView input)
        {
            switch (input)
            {
                case Entry entry:
                    return entry.Placeholder;
                case Editor editor:
                    return editor.Placeholder;
                case SearchBar searchBar:
                    return searchBar.Placeholder;
                default:
                    return null;
            }
        }

        /// <summary>
        /// The activity's alert dialog for Page.DisplayAlert: shown, then closed with its cancel
        /// button.
        /// </summary>
        private void OnPageAlert(Page sender, AlertArguments arguments)
        {
            lock (_alerts)
            {
                _alerts.Add(arguments.Message);
            }

            _console.WriteLine("[alert] " + arguments.Message);
            arguments.SetResult(false);
        }

        private void OnLoopError(Exception exception)
        {
            OnLoopError(exception, null);
        }

        private void OnLoopError(Exception exception, string what)
        {
            lock (_errors)
            {
                _errors.Add(exception);
            }

            // The app's log (LogHelper, below) writes the whole stack; the host names the fault.
            var frame = exception.StackTrace?.Split('\n').Select(l => l.Trim()).FirstOrDefault(l => l.Length > 0);
            _console.WriteLine("[host] unhandled exception on the main thread" + (what == null ? string.Empty : " (" + what + ")") + ": " + exception.GetType().Name + ": " + exception.Message + (frame == null ? string.Empty : " " + frame));

            try
            {
                LogHelper.Error(exception, "Android Environment Unhandled Exception");
            }
            catch
            {
                // The log is the app's; the host has printed the exception already.
            }
        }

        private void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            if (e.ExceptionObject is Exception exception)
            {
                LogHelper.Error(exception, "Current Domain Unhandled Exception");
            }
        }

        private void OnUnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            lock (_errors)
            {
                _errors.Add(e.Exception);
            }

            _console.WriteLine("[host] unobserved task exception: " + e.Exception.GetBaseException().Message);

            try
            {
                LogHelper.Error(e.Exception, "Task Scheduler Unobserved Task Exception");
            }
            catch
            {
                // As above.
            }

            e.SetObserved();
        }

        private sealed class ReferenceComparer : IEqualityComparer<object>
        {
            public static readonly ReferenceComparer Instance = new ReferenceComparer();

            public new bool Equals(object x, object y)
            {
                return x is string && y is string ? string.Equals(x, y) : ReferenceEquals(x, y);
            }

            public int GetHashCode(object obj)
            {
                return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(obj);
            }
        }
    }
}
