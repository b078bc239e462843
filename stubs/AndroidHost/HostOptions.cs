// Stands in for the Android phone's settings: which server the app talks to, where its data lives, phone or tablet.
using System;
using System.IO;

namespace CyleRia.AndroidHost
{
    public sealed class HostOptions
    {
        public const string DefaultApiUrl = "http://127.0.0.1:5080";

        /// <summary>
        /// The ApiServer the app's server addresses point at; default CYLERIA_API_URL, else
        /// http://127.0.0.1:5080.
        /// </summary>
        public string ApiUrl { get; set; } = Environment.GetEnvironmentVariable("CYLERIA_API_URL") is string url && url.Length > 0 ? url : DefaultApiUrl;

        /// <summary>
        /// The app's data folder (LocalApplicationData, through XDG_DATA_HOME); created when missing.
        /// </summary>
        public string DataDir { get; set; } = Path.Combine(Directory.GetCurrentDirectory(), "cyleria-data");

        /// <summary>
        /// A tablet (1024x768, landscape) instead of a phone (360x640, portrait).
        /// </summary>
        public bool Tablet { get; set; }

        /// <summary>
        /// Where the host prints pages, platform events and (when it is not the console) dialogs.
        /// </summary>
        public TextWriter Output { get; set; } = Console.Out;

        /// <summary>
        /// Print each page or popup the user comes to, with its texts.
        /// </summary>
        public bool PrintPages { get; set; } = true;
    }
}
