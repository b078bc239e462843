// Stands in for the Android phone in a person's hands: starts the app and takes taps and typing from the terminal.
using System;
using System.Collections.Generic;
using System.Threading;
using Xamarin.Essentials;

namespace CyleRia.AndroidHost
{
    /// <summary>
    /// Takes the phone's input as typed lines on stdin instead of touches on a screen. Main parses
    /// the options and starts PhoneHost. A background thread then splits each line into a
    /// lowercased command word and the rest, and calls the matching PhoneHost method; any exception
    /// is printed and reading goes on.
    /// </summary>
    public static class Program
    {
        private const string Usage =
            "usage: AndroidHost [--api URL] [--data DIR] [--tablet]\n" +
            "  --api URL   the ApiServer (default: CYLERIA_API_URL, else " + HostOptions.DefaultApiUrl + ")\n" +
            "  --data DIR  the app's data folder (default ./cyleria-data)\n" +
            "  --tablet    a 1024x768 tablet instead of a 360x640 phone\n" +
            "commands on stdin: tap TEXT (or a picture's name) | hold TEXT | type FIELD TEXT (quote a FIELD with blanks) | toggle TEXT | scroll |\n" +
            "  back | menu | texts | network off|wifi|cellular | confirm yes|no | player end | sleep | resume | quit";

        public static int Main(string[] args)
        {
            var options = new HostOptions();

            for (var i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "--api" when i + 1 < args.Length:
                        options.ApiUrl = args[++i];
                        break;
                    case "--data" when i + 1 < args.Length:
                        options.DataDir = args[++i];
                        break;
                    case "--tablet":
                        options.Tablet = true;
                        break;
                    case "-h":
                    case "--help":
                        Console.WriteLine(Usage);
                        return 0;
                    default:
                        Console.Error.WriteLine("unknown option " + args[i]);
                        Console.Error.WriteLine(Usage);
                        return 2;
                }
            }

            var stop = new ManualResetEventSlim();
            Console.CancelKeyPress += (sender, e) =>
            {
                e.Cancel = true;
                stop.Set();
            };

            using (var host = PhoneHost.Start(options))
            {
                var reader = new Thread(() => ReadCommands(host, stop)) { IsBackground = true, Name = "stdin" };
                reader.Start();

                // The run ends only when Ctrl+C, quit or exit sets stop, or when host.Exited is
                // signalled; the host is then disposed, and the background reader thread does not
                // hold the process open.
                WaitHandle.WaitAny(new[] { stop.WaitHandle, host.Exited });
            }

            return 0;
        }

        private static void ReadCommands(PhoneHost host, ManualResetEventSlim stop)
        {
            string line;

            while ((line = Console.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0)
                {
                    continue;
                }

                var space = line.IndexOf(' ');
                var command = (space < 0 ? line : line.Substring(0, space)).ToLowerInvariant();
                var rest = space < 0 ? string.Empty : line.Substring(space + 1).Trim();

                try
                {
                    switch (command)
                    {
                        case "tap":
                            host.Tap(Unquote(rest));
                            break;
                        case "type":
                            var (field, text) = SplitField(rest);
                            host.Type(field, text);
                            break;
                        case "hold":
                            host.Hold(Unquote(rest));
                            break;
                        case "toggle":
                            host.Toggle(Unquote(rest));
                            break;
                        case "scroll":
                            host.Scroll();
                            break;
                        case "network" when rest == "off":
                            host.Network(NetworkAccess.None);
                            break;
                        case "network" when rest == "wifi":
                            host.Network(NetworkAccess.Internet, ConnectionProfile.WiFi);
                            break;
                        case "network" when rest == "cellular":
                            host.Network(NetworkAccess.Internet, ConnectionProfile.Cellular);
                            break;
                        case "confirm" when rest == "yes" || rest == "no":
                            host.Confirm(rest == "yes");
                            break;
                        case "player" when rest == "end":
                            host.EndPlayback();
                            break;
                        case "back":
                            host.Back();
                            break;
                        case "menu":
                            host.OpenMenu();
                            break;
                        case "texts":
                            host.PrintCurrentPage();
                            break;
                        case "sleep":
                            host.Sleep();
                            break;
                        case "resume":
                            host.Resume();
                            break;
                        case "quit":
                        case "exit":
                            stop.Set();
                            return;
                        case "help":
                            Console.WriteLine(Usage);
                            break;
                        default:
                            Console.WriteLine("[host] unknown command \"" + command + "\"; " + Usage.Substring(Usage.IndexOf("commands", StringComparison.Ordinal)));
                            break;
                    }
                }
                catch (Exception exception)
                {
                    Console.WriteLine("[host] " + exception.Message);
                }
            }

            // End of input: the app keeps running until Ctrl+C or the app quits.
        }

        /// <summary>
        /// "FIELD TEXT" or "\"FIELD WITH BLANKS\" TEXT".
        /// </summary>
        private static (string, string) SplitField(string rest)
        {
            if (rest.StartsWith("\"", StringComparison.Ordinal))
            {
                var end = rest.IndexOf('"', 1);
                if (end > 0)
                {
                    return (rest.Substring(1, end - 1), Unquote(rest.Substring(end + 1).Trim()));
                }
            }

            var space = rest.IndexOf(' ');
            return space < 0 ? (rest, string.Empty) : (rest.Substring(0, space), Unquote(rest.Substring(space + 1).Trim()));
        }

        private static string Unquote(string text)
        {
            return text.Length >= 2 && text.StartsWith("\"", StringComparison.Ordinal) && text.EndsWith("\"", StringComparison.Ordinal) ? text.Substring(1, text.Length - 2) : text;
        }
    }
}
