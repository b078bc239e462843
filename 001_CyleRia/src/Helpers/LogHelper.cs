/*
 * Routes app logging through NLog to three files in the local application data folder and to the
 * console, and reports errors to App Center. Setup moves the previous run's session file aside,
 * builds the NLog configuration and marks the helper ready. Every public logging method calls
 * Setup on first use, so no start-up call is needed. Each log call tags its event with a
 * "calledPlace" string from GetCalledPlace, which the layouts print. The Get...LogBytes methods
 * read the files back under the same lock Setup holds while renaming them, so a read never
 * overlaps the rotation.
 */
using System;
using System.Runtime.CompilerServices;
using System.Text;
using Microsoft.AppCenter.Crashes;
using NLog;
using NLog.Config;
using NLog.Targets;
using NLogLogger = NLog.Logger;
using System.IO;

namespace CyleRia.Helpers
{
    public static class LogHelper
    {

		public static void Setup()
		{
			// The flag is cleared first, so if rotation fails and the method returns early, the
			// helper stays unconfigured and the next logging call runs Setup again.
			_setuped = false;
            try
    		{
                // Rotation turns the prior run's current-session file into the last-session file,
                // replacing any older one. _moved records that this happened, and
                // GetLogForCrashReport depends on it.
                if (File.Exists(_currentFilePath))
                {
                    lock (_fileLocker)
                    {
    				    if (File.Exists(_previousFilePath))
    				    {
    					    File.Delete(_previousFilePath);
    				    }
    				    File.Move(_currentFilePath, _previousFilePath);
                        _moved = true;
                    }
                }
            }
            catch (IOException e)
            {
                Crashes.TrackError(e, new System.Collections.Generic.Dictionary<string, string> { { "Failed to setup logger.", string.Empty } });
                return;
            }

			var config = new LoggingConfiguration();

			// Takes Debug to Warn events for the session file as a short line of time, level, call
			// place and message. At 7,000,000 bytes NLog archives the file with rolling numbering.
			// KeepFileOpen leaves the handle open, which is why GetLogBytes opens with
			// FileShare.ReadWrite.
			var curLogFile = new FileTarget {
				FileName = _currentFilePath,
				Header = "date: ${date}",
				Layout = "${time} ${level} ${event-properties:item=calledPlace} ${message}",
				KeepFileOpen = true,
				ConcurrentWrites = true,
				ArchiveAboveSize = FileLimitLow,
				ArchiveNumbering = ArchiveNumberingMode.Rolling
			};

			// Writes to the same session file as curLogFile, but for Error and Fatal it adds the
			// exception (down to 10 inner levels) and the top 10 stack frames.
			var curErrorLogFile = new FileTarget
			{
				FileName = _currentFilePath,
				Header = "date: ${date}",
				Layout = "${time} ${level} ${event-properties:item=calledPlace} ${message} ${exception:format=ToString,Data:maxInnerExceptionLevel=10} ${newline} stacktrace: ${stacktrace:topFrames=10}",
				KeepFileOpen = true,
				ConcurrentWrites = true,
				ArchiveAboveSize = FileLimitLow,
				ArchiveNumbering = ArchiveNumberingMode.Rolling
			};

			// The permanent history file is never cleared on start-up, so it grows across sessions
			// until the size check below deletes it.
			var permLogErrorFile = new FileTarget
			{
				FileName = _permanentFilePath,
				Layout = "${date} ${level} ${event-properties:item=calledPlace} ${message} ${exception:format=ToString,Data:maxInnerExceptionLevel=10} ${newline} stacktrace: ${stacktrace:topFrames=10}",
				DeleteOldFileOnStartup = false
			};

			var permLogFile = new FileTarget
			{
				FileName = _permanentFilePath,
				Layout = "${date} ${message}",
				DeleteOldFileOnStartup = false
			};

			var errorLogFile = new ConsoleTarget {
				Layout = "${time} ${level} ${event-properties:item=calledPlace} ${message} ${exception:format=ToString,Data:maxInnerExceptionLevel=10}"
			};

		    // Rules are keyed by logger name. _logger ("logger") feeds the session file, and from
		    // Error up it also feeds the permanent file and the console. _permanentlogger feeds
		    // only the permanent file, at every level. Trace is below Debug, so Trace events match
		    // no rule.
		    config.AddRule(LogLevel.Debug, LogLevel.Warn, curLogFile, LoggerName);
		    config.AddRule(LogLevel.Error, LogLevel.Fatal, curErrorLogFile, LoggerName);
		    config.AddRule(LogLevel.Error, LogLevel.Fatal, permLogErrorFile, LoggerName);
		    config.AddRule(LogLevel.Error, LogLevel.Fatal, errorLogFile, LoggerName);
		    config.AddRuleForAllLevels(permLogFile, PermanentLoggerName);

            LogManager.Configuration = config;

			// Set before the size check so the PermanentLog calls below see the helper as ready
			// and do not re-enter Setup.
			_setuped = true;

            try
            {
                // Above 100,000,000 bytes the history is dropped and restarted with a marker line.
                // An IOException here is logged through the configuration that now works, instead
                // of aborting Setup.
                if (File.Exists(_permanentFilePath) && new FileInfo(_permanentFilePath).Length > PermanentFileLimit)
                {
                    File.Delete(_permanentFilePath);
                    PermanentLog("----------------------Old file overflowed----------------------");

                }
            }
            catch (IOException e)
            {
                Error(e);
            }

            PermanentLog("----------------------Start session----------------------");
        }

		/// <summary>
		/// The caller attributes make the compiler fill in the source file, member and line, so
		/// callers pass only the message; the other level methods work the same way.
		/// </summary>
		public static void Trace(string message = null, [CallerFilePath] string callerFilePath = null, [CallerMemberName]string callerName = null, [CallerLineNumber]int callerLine = -1)
		{
			if (!_setuped)
			{
				Setup();
			}

            var logEvent = new LogEventInfo();
			// Read by ${event-properties:item=calledPlace} in every layout except the one used by
			// the permanent logger.
			logEvent.Properties["calledPlace"] = GetCalledPlace(callerFilePath, callerName, callerLine);

			logEvent.Message = message;
		    _logger.Trace(logEvent);
		}

		public static void Debug(string message = null, [CallerFilePath] string callerFilePath = null, [CallerMemberName]string callerName = null, [CallerLineNumber]int callerLine = -1)
		{
			if (!_setuped)
			{
				Setup();
			}

			var logEvent = new LogEventInfo();
			logEvent.Properties["calledPlace"] = GetCalledPlace(callerFilePath, callerName, callerLine);

			logEvent.Message = message;
		    _logger.Debug(logEvent);
        }

		public static void Info(string message = null, [CallerFilePath] string callerFilePath = null, [CallerMemberName]string callerName = null, [CallerLineNumber]int callerLine = -1)
		{
			if (!_setuped)
			{
				Setup();
			}

			var logEvent = new LogEventInfo();
			logEvent.Properties["calledPlace"] = GetCalledPlace(callerFilePath, callerName, callerLine);

			logEvent.Message = message;
			_logger.Info(logEvent);
		}

		public static void Warn(string message = null, [CallerFilePath] string callerFilePath = null, [CallerMemberName]string callerName = null, [CallerLineNumber]int callerLine = -1)
		{
			if (!_setuped)
			{
				Setup();
			}

			var logEvent = new LogEventInfo();
			logEvent.Properties["calledPlace"] = GetCalledPlace(callerFilePath, callerName, callerLine);

			logEvent.Message = message;
			_logger.Warn(logEvent);
		}

		public static void Error(Exception exception = null, string message = null, [CallerFilePath] string callerFilePath = null, [CallerMemberName]string callerName = null, [CallerLineNumber]int callerLine = -1)
		{
			if (!_setuped)
			{
				Setup();
			}

			var logEvent = new LogEventInfo();
			var calledPlace = GetCalledPlace(callerFilePath, callerName, callerLine);
			logEvent.Properties["calledPlace"] = calledPlace;

			logEvent.Message = message;
			logEvent.Exception = exception;
			_logger.Error(logEvent);

			// Unlike the other levels, Error also sends the exception to App Center with the
			// message and call place. Null strings become empty because the property dictionary
			// stores them as values.
			Crashes.TrackError(exception, new System.Collections.Generic.Dictionary<string, string> { { "Message", message ?? string.Empty }, { "CalledPlace", calledPlace ?? string.Empty } });
		}

		public static void Fatal(string message = null, [CallerFilePath] string callerFilePath = null, [CallerMemberName]string callerName = null, [CallerLineNumber]int callerLine = -1)
		{
			if (!_setuped)
			{
				Setup();
			}

			var logEvent = new LogEventInfo();
			logEvent.Properties["calledPlace"] = GetCalledPlace(callerFilePath, callerName, callerLine);

			logEvent.Message = message;
			_logger.Fatal(logEvent);
		}

        public static void PermanentLog(string message)
        {
            if (!_setuped)
            {
                Setup();
            }

            // Logs at Info through the permanent logger, whose layout writes only the date and
            // message, with no level or call place.
            _permanentlogger.Info(message);
		}

		public static byte[] GetPermanentLogBytes()
		{
			return GetLogBytes(_permanentFilePath);
		}

		public static byte[] GetCurrentLogBytes()
		{
			return GetLogBytes(_currentFilePath);
		}

		public static byte[] GetLastSessionLogBytes()
		{
			return GetLogBytes(_previousFilePath);
		}

		public static byte[] GetLogForCrashReport()
		{
			// After a rotation the current file holds only this run, so the previous run's log is
			// returned. Without a rotation there was no earlier file, and the current one is used.
			if (!_moved)
			{
				return GetLogBytes(_currentFilePath);
			}

			return GetLogBytes(_previousFilePath);
		}

		/// <summary>
		/// Returns null when the file is missing, when it is 7,300,000 bytes or larger, or when
		/// reading throws IOException. Holding _fileLocker stops Setup from renaming the file
		/// mid-read. FileShare.ReadWrite lets the open succeed while NLog still holds its write
		/// handle.
		/// </summary>
		private static byte[] GetLogBytes(string filename)
		{
            lock(_fileLocker)
            {
    			try
    			{
    				if (File.Exists(filename))
    				{
    					byte[] bytes;
    					using (var stream = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
    					using (var memory = new MemoryStream())
    					{
    						stream.CopyTo(memory);
    						bytes = memory.ToArray();
    					}
    					// The whole file is copied into memory first and only then checked against
    					// the limit.
    					return bytes.Length < FileLimitHigh ? bytes : null;
    				}
    				return null;
    			}
    			catch (IOException e)
    			{
                    Crashes.TrackError(e, new System.Collections.Generic.Dictionary<string, string> { { "Failed to setup logger.", string.Empty } });
    				return null;
    			}
            }
		}

		/// <summary>
		/// Keeps only the text after the last '/', then appends the member and line. For example,
		/// "/src/Views/HomePage.cs", "OnAppearing", 42 gives "HomePage.cs|OnAppearing|42". A path
		/// with no '/' gives index 0 and is kept whole.
		/// </summary>
		static string GetCalledPlace(string callerFilePath, string callerName, int callerLine)
		{
			StringBuilder builder = new StringBuilder();
			if (callerFilePath != null)
			{
				int index = callerFilePath.LastIndexOf("/", StringComparison.Ordinal) + 1;
				builder.Append(callerFilePath.Substring(index, callerFilePath.Length - index));
			}

			if (callerName != null)
			{
				builder.Append("|" + callerName);
			}

			builder.Append(string.Format("|{0}", callerLine));

			return builder.ToString();
		}

		const string LoggerName = "logger";
		const string PermanentLoggerName = "permanentLoger";
		/// <summary>
		/// Sizes in bytes: the session file archives at 7,000,000, files read back must be under
		/// 7,300,000, and the history file resets above 100,000,000.
		/// </summary>
		const int FileLimitLow = 7 * 1000 * 1000;
        const int FileLimitHigh = 73 * 100 * 1000;
        const int PermanentFileLimit = 100 * 1000 * 1000;

		static bool _moved;
		static bool _setuped;

		/// <summary>
		/// Fetched in the static initializer before any configuration exists; the rules assigned in
		/// Setup later match these loggers by their names.
		/// </summary>
		static NLogLogger _logger = LogManager.GetLogger(LoggerName);
    	static NLogLogger _permanentlogger = LogManager.GetLogger(PermanentLoggerName);

		static string _previousFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "LastSessionLog.log");
		static string _currentFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "CurrentSessionLog.log");
		static string _permanentFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "AllHistoryLog.log");
		static object _fileLocker = new object();
    }
}
