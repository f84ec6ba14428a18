/*
 * Wraps a log4net logger and can also echo messages to the console and the Windows event log.
 * Initialize must run first: it sets up one file appender that passes only events from the chosen
 * logger, then sets the root level. Each level has a guard that formatted overloads check before
 * building text, and a writer that sends to every enabled target and swallows failures. ErrorOnce
 * keeps an in-memory map from message to the time it was last written, to limit repeats.
 */
using log4net;
using log4net.Appender;
using log4net.Core;
using log4net.Filter;
using log4net.Layout;
using log4net.Repository.Hierarchy;
using MelsaRa.Shared.Lib.Base.Config;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace MelsaRa.AutoBackup.LibEngine.DataStructures
{
	public class LogEngine
	{
		/// <summary>
		/// Set on the first Initialize, after which later calls return early and their arguments
		/// are ignored.
		/// </summary>
		private bool _initialized;
		private string _loggerName = "";
		/// <summary>
		/// Message text mapped to the time it was last written by ErrorOnce. The map grows by one
		/// entry for each distinct message.
		/// </summary>
		private readonly Dictionary<string, DateTime> ErrorDateMap = [];
		private ILog _logger;
		private bool _writeToConsoleToo;

		private bool _writeToEventlogToo;
		private bool _writeToEventlogOnlyErrorOrAbove;

		#region Public Methods

		public void DeInitialize() {

		}

		public void Initialize(string logFilename, string loggerName, int logLevel, bool writeToConsoleToo = false, bool writeToEventlogToo = false, bool writeToEventlogOnlyErrorOrAbove = true) {
			// Any level above 20 is lowered to 20, so an older value of 50 is logged at Info.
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

			// Must be set before Setup, because Setup's logger filter reads it.
			_loggerName = loggerName;

			Setup(logFilename);

			Hierarchy hierarchy =
				(Hierarchy)LogManager.GetRepository();

			// Unsubscribe first to prevent duplicate event registrations if Initialize is called more than once
			hierarchy.ConfigurationChanged -= this.OnConfigurationChanged;
			hierarchy.ConfigurationChanged += this.OnConfigurationChanged;

			// After the clamp, 10 maps to Error, 20 to Info, and any other value, such as 0 or 15,
			// turns logging Off.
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

		/// <summary>
		/// Attaches a file appender to the root logger. Its filter chain accepts events whose
		/// logger name matches _loggerName and denies all others, so other loggers never reach this
		/// file.
		/// </summary>
		private void Setup(string logFilename) {
			Hierarchy hierarchy = (Hierarchy)LogManager.GetRepository();

			// init all appenders
			PatternLayout patternLayout = new();

			patternLayout.ConversionPattern = $"[%date] [{Product.VersionString}] [%-5level] - %message%newline";
			patternLayout.ActivateOptions();



			//init Filters

			LoggerMatchFilter loggerFilter = new();
			loggerFilter.LoggerToMatch = _loggerName;
			loggerFilter.AcceptOnMatch = true;

			DenyAllFilter denyAll = new();

			//Create the Appender
			FileAppender fileAppender = new();
			fileAppender.AppendToFile = true;
			fileAppender.File = logFilename;
			fileAppender.Layout = patternLayout;
			// MinimalLock opens the file only for each write, so other processes can open it
			// between entries.
			fileAppender.LockingModel = new FileAppender.MinimalLock();

			fileAppender.AddFilter(loggerFilter);
			fileAppender.AddFilter(denyAll);
			fileAppender.ActivateOptions();

			hierarchy.Root.AddAppender(fileAppender);

			// Temporarily sets the root level to All. Initialize replaces it with the configured
			// level right after.
			hierarchy.Root.Level = Level.All;
			hierarchy.Configured = true;
		}

		private void OnConfigurationChanged(object sender, EventArgs e) {

		}


		/// <summary>
		/// Returns an empty string when dumping fails, so logging an object never throws.
		/// </summary>
		public static string DumpObject(object logObject) {
			try {
				TextWriter o = new StringWriter();
				ObjectDumper.Write(logObject, 1, o, true);
				return o.ToString();
			} catch {
				// dis be handle to avoid the program to fuzz around if the log dump fails
				return "";
			}
		}


		public bool IsInfoEnabled() {
			// The console, or the event log when it is not limited to errors, counts as enabled
			// whatever the log4net level is.
			bool bInclude = this._writeToConsoleToo || (this._writeToEventlogToo && !this._writeToEventlogOnlyErrorOrAbove);
			return bInclude || this._logger != null && this._logger.IsInfoEnabled;
		}
		public void Info(string message) {
			try {
				if (_writeToConsoleToo) {
					Console.WriteLine(message);
				}
				if (_writeToEventlogToo && !_writeToEventlogOnlyErrorOrAbove) {
					// The logger name is used as the event log source.
					EventLog.WriteEntry(_loggerName, message);
				}
				// If no listener, this.logger might be null, even after setting up...
				_logger.Info(message);
			} catch {
				// swallow exception
			}
		}
		/// <summary>
		/// Formats only when some target would take the message.
		/// </summary>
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
				if (_writeToEventlogToo && !_writeToEventlogOnlyErrorOrAbove) {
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
		public void Warning(Exception ex, string message, params object[] parameters) {
			if (IsWarningEnabled()) {
				Warning(AppendException(string.Format(message, parameters), ex));
			}
		}
		public void Warning(Exception ex) {
			if (ex == null) {
				throw new ArgumentNullException("ex");
			}
			if (IsWarningEnabled()) {
				Warning(GetFormatedException(ex));
			}
		}

		public bool IsErrorEnabled() {
			return (_writeToConsoleToo || _writeToEventlogToo || (this._logger != null && this._logger.IsErrorEnabled));
		}
		public void Error(string message) {
			try {
				if (_writeToConsoleToo) {
					Console.WriteLine(message);
				}
				// Errors go to the event log whenever it is enabled, regardless of the errors-only
				// flag.
				if (_writeToEventlogToo) {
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
		public void Error(Exception ex) {
			if (IsErrorEnabled()) {
				Error(GetFormatedException(ex));
			}
		}
		/// <summary>
		/// Suppresses a repeat of the same text within 24 hours of the last written copy.
		/// Suppressed calls do not move the timestamp. For example, a message logged at 09:00 is
		/// dropped at 15:00 and written again at 09:01 the next day.
		/// </summary>
		public void ErrorOnce(string message) {
			// Write only every 24 hours, and always after a fresh start
			if (ErrorDateMap.ContainsKey(message)) {
				if (ErrorDateMap[message] > (DateTime.Now - new TimeSpan(1, 0, 0, 0))) {
					return;
				}
				ErrorDateMap[message] = DateTime.Now;
			} else {
				ErrorDateMap.Add(message, DateTime.Now);
			}

			Error(message);
		}

		public void ErrorOnce(Exception ex) {
			if (ex == null) {
				throw new ArgumentNullException("ex");
			}
			if (IsErrorEnabled()) {
				// The formatted text includes the stack trace, so the same exception from
				// different call sites gives different keys.
				ErrorOnce(GetFormatedException(ex));
			}
		}
		public void ErrorOnce(string message, Exception ex) {
			if (IsErrorEnabled()) {
				ErrorOnce(AppendException(message, ex));
			}
		}


		public bool IsFatalEnabled() {
			return (_writeToConsoleToo || _writeToEventlogToo || (this._logger != null && this._logger.IsFatalEnabled));
		}
		public void Fatal(string message) {
			try {
				if (_writeToConsoleToo) {
					Console.WriteLine(message);
				}
				if (_writeToEventlogToo) {
					EventLog.WriteEntry(_loggerName, message, EventLogEntryType.Error);
				}
				_logger.Fatal(message);
			} catch {
				// swallow exception
			}
		}
		public void Fatal(string message, params object[] parameters) {
			if (IsFatalEnabled()) {
				Fatal(string.Format(message , parameters));
			}
		}
		public void Fatal(string message, Exception ex) {
			if (IsFatalEnabled()) {
				Fatal(AppendException(message , ex));
			}
		}
		public void Fatal(Exception ex) {
			if (ex == null) {
				throw new ArgumentNullException("ex");
			}
			if (IsFatalEnabled()) {
				Fatal(GetFormatedException(ex));
			}
		}

		/// <summary>
		/// Puts the message and a "===" line before the formatted exception. A blank message gives
		/// the exception text alone.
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

		/// <summary>
		/// Gives the message and stack trace, plus only the innermost level's message framed by
		/// "===" lines. Deeper inner exceptions are not included.
		/// </summary>
		private static string GetFormatedException(Exception ex) {
			string lexMsg = string.Empty;

			lexMsg += ex.Message + Environment.NewLine;
			lexMsg += ex.StackTrace + Environment.NewLine;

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
