/*
 * Sets up log4net's root repository with one file appender and a named logger, and writes messages
 * at four levels through it. Initialize acts only once per instance: it stores the console and
 * event-log flags, calls Setup, maps the numeric level to a root level and fetches the logger.
 * Each write goes to the console and the Windows event log as the flags allow, then to the logger,
 * and any exception is swallowed. The overloads that take format parameters ask the matching
 * Is…Enabled first, so string.Format runs only when something may be written. DeInitialize flushes
 * and detaches the file appender.
 */
using log4net;
using log4net.Appender;
using log4net.Core;
using log4net.Filter;
using log4net.Layout;
using log4net.Repository.Hierarchy;
using MelsaRa.Shared.Lib.Base.Config;
using System;
using System.Diagnostics;

namespace MelsaRa.Shared.Lib.Base.Logging
{
	/// <summary>
	/// The process-wide diagnostic log over log4net: writes debug, info, warning and error lines to a log file
	/// (and, when asked, to the console and the event log).
	/// Lines read "[yyyy-MM-dd HH:mm:ss,fff] [version] [LEVEL] - message".
	/// </summary>
	public class Log
	{
		/// <summary>
		/// Set by the first Initialize and never reset, so later Initialize calls do nothing, even
		/// after DeInitialize.
		/// </summary>
		private bool _initialized;
		private string _loggerName = "";
		private ILog _logger;
		private FileAppender _fileAppender;
		private bool _writeToConsoleToo;

		private bool _writeToEventlogToo;
		private bool _writeToEventlogOnlyErrorOrAbove;

		#region Public Methods

		/// <summary>
		/// Flushes and closes the log file; later calls write nothing and do not throw.
		/// </summary>
		public void DeInitialize() {
			try {
				if (_fileAppender != null) {
					// Flush waits at most 5000 ms; the appender is removed from the root before
					// Close, so no event reaches a closed appender.
					_fileAppender.Flush(5000);
					((Hierarchy)LogManager.GetRepository()).Root.RemoveAppender(_fileAppender);
					_fileAppender.Close();
					_fileAppender = null;
				}
			} catch {
				// swallow exception
			}
		}

		public void Initialize(string logFilename, string loggerName, int logLevel, bool writeToConsoleToo = false, bool writeToEventlogToo = false, bool writeToEventlogOnlyErrorOrAbove = true) {
			// The cap changes only the local value, so 50 and 100 end up as Level.Info; e.g. 50
			// becomes 20, which maps to Info.
			if (logLevel > 20) {
				// set to INFO!  BUT deal with it if there are older conf files around with DEBUG value.
				logLevel = 20;
			}

			if (_initialized) {
				return;
			}

			_initialized = true;

			_writeToConsoleToo = writeToConsoleToo;
			_writeToEventlogToo = writeToEventlogToo;
			_writeToEventlogOnlyErrorOrAbove = writeToEventlogOnlyErrorOrAbove;

			_loggerName = loggerName;

			// _loggerName must already be set here, because Setup's logger filter matches on it.
			Setup(logFilename);

			Hierarchy hierarchy =
				(Hierarchy)LogManager.GetRepository();

			// Any other value left after the cap, e.g. 0 or 15, turns logging off.
			switch (logLevel) {
				case 10:
					hierarchy.Root.Level = Level.Error;
					break;
				case 20:
					hierarchy.Root.Level = Level.Info;
					break;
				case 50:
					hierarchy.Root.Level = Level.Debug;
					break;
				case 100:
					hierarchy.Root.Level = Level.All;
					break;
				default:
				{
					hierarchy.Root.Level = Level.Off;
					break;
				}
			}

			_logger = LogManager.GetLogger(_loggerName);
		}

		private void Setup(string logFilename) {
			Hierarchy hierarchy = (Hierarchy)LogManager.GetRepository();

			// init all appenders
			PatternLayout patternLayout = new();

			// The product version is fixed into the pattern text once, when the appender is built.
			patternLayout.ConversionPattern = $"[%date] [{Product.VersionString}] [%-5level] - %message%newline";
			patternLayout.ActivateOptions();

			//init Filters

			LoggerMatchFilter loggerFilter = new();
			// Filters run in order: events from the named logger are accepted, and everything else
			// falls through to DenyAllFilter and is dropped, so other loggers do not write to this
			// file.
			loggerFilter.LoggerToMatch = _loggerName;
			loggerFilter.AcceptOnMatch = true;

			DenyAllFilter denyAll = new();

			//Create the Appender
			FileAppender fileAppender = new();
			fileAppender.AppendToFile = true;
			fileAppender.File = logFilename;
			fileAppender.Layout = patternLayout;
			// MinimalLock holds the file open only during each write, so other processes can open
			// it between writes.
			fileAppender.LockingModel = new FileAppender.MinimalLock();

			fileAppender.AddFilter(loggerFilter);
			fileAppender.AddFilter(denyAll);
			fileAppender.ActivateOptions();

			hierarchy.Root.AddAppender(fileAppender);
			_fileAppender = fileAppender;

			// This All is temporary; Initialize overwrites it with the mapped level right after
			// Setup returns.
			hierarchy.Root.Level = Level.All;
			hierarchy.Configured = true;
		}

		public bool IsDebugEnabled() {
			// When console output, or event-log output below error, is on, this is true whatever
			// the logger's level is, so the message is formatted and passed on.
			bool bInclude = this._writeToConsoleToo || (this._writeToEventlogToo && !this._writeToEventlogOnlyErrorOrAbove);
			return bInclude || this._logger != null && this._logger.IsDebugEnabled;
		}
		public void Debug(string message) {
			try {
				if (_writeToConsoleToo) {
					Console.WriteLine(message);
				}
				// The event log receives debug, info and warning lines only when
				// writeToEventlogOnlyErrorOrAbove is false; the entry's source is the logger name.
				if (_writeToEventlogToo && !_writeToEventlogOnlyErrorOrAbove && OperatingSystem.IsWindows()) {
					EventLog.WriteEntry(_loggerName, message);
				}
				// Before Initialize, _logger is null; the resulting exception is swallowed by the
				// catch below.
				_logger.Debug(message);
			} catch {
				// swallow exception
			}
		}
		public void Debug(string message, params object[] parameters) {
			if (IsDebugEnabled()) {
				Debug(string.Format(message, parameters));
			}
		}
		public void Debug(Exception ex) {
			if (ex == null) {
				// A null exception throws even when debug output is off.
				throw new ArgumentNullException("ex");
			}
			if (IsDebugEnabled()) {
				Debug(GetFormatedException(ex));
			}
		}

		public bool IsInfoEnabled() {
			bool bInclude = this._writeToConsoleToo || (this._writeToEventlogToo && !this._writeToEventlogOnlyErrorOrAbove);
			return bInclude || this._logger != null && this._logger.IsInfoEnabled;
		}
		public void Info(string message) {
			try {
				if (_writeToConsoleToo) {
					Console.WriteLine(message);
				}
				if (_writeToEventlogToo && !_writeToEventlogOnlyErrorOrAbove && OperatingSystem.IsWindows()) {
					EventLog.WriteEntry(_loggerName, message);
				}
				// If no listener, this.logger might be null, even after setting up...
				_logger.Info(message);
			} catch {
				// swallow exception
			}
		}
		public void Info(string message, params object[] parameters) {
			if (this.IsInfoEnabled()) {
				Info(string.Format(message, parameters));
			}
		}

		public bool IsWarningEnabled() {
			bool bInclude = this._writeToConsoleToo || (this._writeToEventlogToo && !this._writeToEventlogOnlyErrorOrAbove);
			return bInclude || this._logger != null && this._logger.IsWarnEnabled;
		}
		public void Warning(string message) {
			try {
				if (_writeToConsoleToo) {
					Console.WriteLine(message);
				}
				if (_writeToEventlogToo && !_writeToEventlogOnlyErrorOrAbove && OperatingSystem.IsWindows()) {
					EventLog.WriteEntry(_loggerName, message, EventLogEntryType.Warning);
				}
				// If no listener, the this.logger might be null, even after setting up...
				_logger.Warn(message);
			} catch {
				// swallow exception
			}
		}
		public void Warning(string message, params object[] parameters) {
			if (IsWarningEnabled()) {
				Warning(string.Format(message, parameters));
			}
		}

		public bool IsErrorEnabled() {
			// The event-log flag alone enables errors, since Error writes to the event log
			// whenever that flag is set.
			return (_writeToConsoleToo || _writeToEventlogToo || (this._logger != null && this._logger.IsErrorEnabled));
		}
		public void Error(string message) {
			try {
				if (_writeToConsoleToo) {
					Console.WriteLine(message);
				}
				if (_writeToEventlogToo && OperatingSystem.IsWindows()) {
					EventLog.WriteEntry(_loggerName, message, EventLogEntryType.Error);
				}
				_logger.Error(message);
			} catch {
				// swallow exception
			}
		}
		public void Error(string message, params object[] parameters) {
			if (IsErrorEnabled()) {
                Error(string.Format(message, parameters));
			}
		}
		public void Error(Exception ex, string message, params object[] parameters) {
			if (IsErrorEnabled()) {
				Error(AppendException(string.Format(message, parameters), ex));
			}
		}
		public void Error(string message, Exception ex) {
			if (IsErrorEnabled()) {
                Error(AppendException(message, ex));
			}
		}

		/// <summary>
		/// A blank message gives only the formatted exception, without a leading "===" separator.
		/// </summary>
		private static string AppendException(string message, Exception ex) {
			string lexMsg = string.Empty;

			if (!string.IsNullOrWhiteSpace(message)) {
				lexMsg += message + Environment.NewLine;
                lexMsg += "===" + Environment.NewLine;
			}

			lexMsg += GetFormatedException(ex);
			return lexMsg;
		}

		private static string GetFormatedException(Exception ex) {
			string lexMsg = string.Empty;

			lexMsg += ex.Message + Environment.NewLine;
			lexMsg += ex.StackTrace + Environment.NewLine;

			// Only the inner exception's message is added, not its stack trace or any deeper inner
			// exceptions.
			if (ex.InnerException != null) {
				lexMsg += "===" + Environment.NewLine;
				lexMsg += ex.InnerException.Message + Environment.NewLine;
				lexMsg += "===" + Environment.NewLine;
			}
			return lexMsg;
		}

		#endregion
	}
}
