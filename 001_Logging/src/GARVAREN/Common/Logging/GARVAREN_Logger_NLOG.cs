/*
 * Writes one named add-in's log entries through NLog to one file a day under the user's local
 * application data. Each level pair is switched on or off by a flag that is checked here before
 * the entry reaches NLog. Setting AsmName rebuilds the NLog configuration for the new name.
 * SetLogOptionsFile both reads the options and sets the file name that SaveLogOptionsToFile
 * writes, so it has to run before any save. ZipLogs and RemoveOldLogs work on the same folder and
 * the same file-name pattern that the file target writes.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml.Linq;
using NLog;
using NLog.Config;
using NLog.Targets;

namespace GARVAREN.Common.Logging
{
	/// <summary>
	/// The NLog-backed logger of one add-in: writes to one file a day in its log folder, with the
	/// levels switched in pairs, a retention in days, and an options file that keeps both.
	/// </summary>
	internal class GARVAREN_Logger_NLOG : ILogger
	{
		/// <summary>
		/// SetInitialLogDays uses this when no options file overrides it.
		/// </summary>
		private const int DefaultLogDays = 30;
		private const string OptionsFileName = "LogOptions.xml";

		/// <summary>
		/// Each instance has its own factory, so Configure replaces only this logger's
		/// configuration.
		/// </summary>
		private readonly LogFactory factory = new LogFactory();
		private Logger logger;
		private string asmName;
		private string optionsFile;
		private bool debugAndTrace;
		/// <summary>
		/// By default info, warning, error and fatal are written and debug and trace are not.
		/// </summary>
		private bool infoAndWarning = true;
		private bool errorAndFatal = true;

		public GARVAREN_Logger_NLOG(string asmName)
		{
			// LogFolder has to be set before AsmName, because the AsmName setter calls Configure,
			// which builds the file path from LogFolder.
			LogFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "GARVAREN", "Logs");
			SetInitialLogDays();
			AsmName = asmName;
		}

		/// <summary>
		/// Renaming points the logger at the new name's file.
		/// </summary>
		public string AsmName
		{
			get { return asmName; }
			set
			{
				asmName = value;
				Configure();
			}
		}

		public string FullLogFileName
		{
			// Uses the same name pattern that the file target renders, e.g. AsmName "Tool" gives
			// Tool_ followed by the current yyyyMMdd and ".log".
			get { return Path.Combine(LogFolder, AsmName + "_" + DateTime.Now.ToString("yyyyMMdd") + ".log"); }
		}

		public int LogDays { get; private set; }

		public string LogFolder { get; private set; }

		private void Configure()
		{
			// The date in FileName is rendered for each entry, so writing moves to a new file when
			// the day changes. With KeepFileOpen false the file is opened for each write and not
			// held open between writes.
			FileTarget file = new FileTarget("file")
			{
				FileName = Path.Combine(LogFolder, AsmName + "_${date:format=yyyyMMdd}.log"),
				Layout = "${longdate}|${level:uppercase=true}|${message}${onexception:|${exception:format=tostring}}",
				KeepFileOpen = false
			};
			LoggingConfiguration config = new LoggingConfiguration(factory);
			// The rule passes every level from Trace to Fatal. All filtering is done by the flags
			// in this class.
			config.AddRule(LogLevel.Trace, LogLevel.Fatal, file);
			factory.Configuration = config;
			// The logger is taken from the factory only after the new configuration is assigned,
			// so it writes to the current name's file.
			logger = factory.GetLogger(AsmName);
		}

		public void DisableDebugAndTraceLogging() { debugAndTrace = false; }
		public void DisableErrorAndFatalLogging() { errorAndFatal = false; }
		public void DisableInfoAndWarningLogging() { infoAndWarning = false; }
		public void EnableDebugAndTraceLogging() { debugAndTrace = true; }
		public void EnableErrorAndFatalLogging() { errorAndFatal = true; }
		public void EnableInfoAndWarningLogging() { infoAndWarning = true; }
		public bool IsDebugEnabled() { return debugAndTrace; }
		public bool IsInfoEnabled() { return infoAndWarning; }

		/// <summary>
		/// Deletes this logger's files in the log folder that were last written more than LogDays
		/// ago.
		/// </summary>
		public void RemoveOldLogs()
		{
			if (!Directory.Exists(LogFolder))
			{
				return;
			}
			// With LogDays 30, a file last written 31 days ago is older than the cutoff and is
			// deleted; one written 29 days ago is kept.
			DateTime oldest = DateTime.Now.AddDays(-LogDays);
			foreach (string file in Directory.GetFiles(LogFolder, AsmName + "_*.log"))
			{
				if (File.GetLastWriteTime(file) < oldest)
				{
					try
					{
						File.Delete(file);
					}
					catch (Exception ex)
					{
						// This entry is written only while error logging is enabled.
						WriteError(ex, "Unable to delete old log " + file);
					}
				}
			}
		}

		public void SetInitialLogDays()
		{
			LogDays = DefaultLogDays;
		}

		public void SetLogDays(int setDays)
		{
			// The value only changes in memory; SaveLogOptionsToFile is what keeps it.
			LogDays = setDays;
		}

		/// <summary>
		/// Names the folder of the options file and applies the options saved there.
		/// </summary>
		public void SetLogOptionsFile(string folder)
		{
			// E.g. folder F and AsmName "Tool" give F\Tool_LogOptions.xml.
			optionsFile = Path.Combine(folder, AsmName + "_" + OptionsFileName);
			if (File.Exists(optionsFile))
			{
				XElement options = XElement.Load(optionsFile);
				// Each of the four elements has to be present, because the explicit cast of a
				// missing element throws.
				debugAndTrace = (bool)options.Element("DebugAndTrace");
				infoAndWarning = (bool)options.Element("InfoAndWarning");
				errorAndFatal = (bool)options.Element("ErrorAndFatal");
				LogDays = (int)options.Element("LogDays");
			}
		}

		public void SaveLogOptionsToFile()
		{
			// Uses the same four element names that SetLogOptionsFile reads.
			new XElement("LogOptions", new XElement("DebugAndTrace", debugAndTrace), new XElement("InfoAndWarning", infoAndWarning),
				new XElement("ErrorAndFatal", errorAndFatal), new XElement("LogDays", LogDays)).Save(optionsFile);
		}

		private static string Where(string className, string methodName, string methodParams)
		{
			string where = className + "." + methodName;
			// ("A", "B", "x") gives "A.B (x)"; an empty or null methodParams gives "A.B".
			return string.IsNullOrEmpty(methodParams) ? where : where + " (" + methodParams + ")";
		}

		private static string Join(object[] parameters)
		{
			// { 1, null, "a" } gives "1|null|a". A null array gives "", so Where adds no
			// parentheses.
			return parameters == null ? "" : string.Join("|", parameters.Select(p => p == null ? "null" : p.ToString()));
		}

		/// <summary>
		/// Every public Write and Trace overload ends up in one of these gates, except WriteToLog
		/// and Write.
		/// </summary>
		private void Debug(string msg) { if (debugAndTrace) logger.Debug(msg); }
		private void Trace(string msg) { if (debugAndTrace) logger.Trace(msg); }
		private void Info(string msg) { if (infoAndWarning) logger.Info(msg); }
		private void Warn(string msg) { if (infoAndWarning) logger.Warn(msg); }
		private void Error(Exception ex, string msg) { if (errorAndFatal) logger.Error(ex, msg); }
		private void Fatal(Exception ex, string msg) { if (errorAndFatal) logger.Fatal(ex, msg); }

		public void TraceEnd(string className, string methodName) { Trace("END " + Where(className, methodName, "")); }
		public void TraceEnd(string className, string methodName, object[] parameters) { Trace("END " + Where(className, methodName, Join(parameters))); }
		public void TraceEnd(string className, string methodName, string methodParams) { Trace("END " + Where(className, methodName, methodParams)); }
		public void TraceStart(string className, string methodName) { Trace("START " + Where(className, methodName, "")); }
		public void TraceStart(string className, string methodName, object[] parameters) { Trace("START " + Where(className, methodName, Join(parameters))); }
		public void TraceStart(string className, string methodName, string methodParams) { Trace("START " + Where(className, methodName, methodParams)); }

		public void WriteDebug(string msg) { Debug(msg); }
		/// <summary>
		/// Unlike Where, this overload always adds the parentheses, so msg "x" with "" gives "x
		/// ()".
		/// </summary>
		public void WriteDebug(string msg, string methodParams) { Debug(msg + " (" + methodParams + ")"); }
		public void WriteDebug(string msg, string className, string methodName) { Debug(Where(className, methodName, "") + ": " + msg); }
		public void WriteDebug(string msg, string className, string methodName, string methodParams) { Debug(Where(className, methodName, methodParams) + ": " + msg); }

		public void WriteError(Exception ex, string msg) { Error(ex, msg); }
		public void WriteError(Exception ex, string msg, string methodParams) { Error(ex, msg + " (" + methodParams + ")"); }
		public void WriteError(Exception ex, string msg, string className, string methodName) { Error(ex, Where(className, methodName, "") + ": " + msg); }
		/// <summary>
		/// Only the argument order differs; the call is forwarded to the overload that takes the
		/// exception first.
		/// </summary>
		public void WriteError(string msg, Exception ex, string className, string methodName) { WriteError(ex, msg, className, methodName); }
		public void WriteError(Exception ex, string msg, string className, string methodName, string methodParams) { Error(ex, Where(className, methodName, methodParams) + ": " + msg); }
		/// <summary>
		/// With a null exception, the onexception part of the layout renders nothing, so only the
		/// message is written.
		/// </summary>
		public void WriteError(string msg) { Error(null, msg); }
		public void WriteError(string msg, string className, string methodName) { Error(null, Where(className, methodName, "") + ": " + msg); }
		public void WriteError(string msg, string className, string methodName, string methodParams) { Error(null, Where(className, methodName, methodParams) + ": " + msg); }

		public void WriteFatal(Exception ex, string msg) { Fatal(ex, msg); }
		public void WriteFatal(Exception ex, string msg, string methodParams) { Fatal(ex, msg + " (" + methodParams + ")"); }
		public void WriteFatal(Exception ex, string msg, string className, string methodName) { Fatal(ex, Where(className, methodName, "") + ": " + msg); }
		public void WriteFatal(string msg, Exception ex, string className, string methodName) { WriteFatal(ex, msg, className, methodName); }
		public void WriteFatal(Exception ex, string msg, string className, string methodName, string methodParams) { Fatal(ex, Where(className, methodName, methodParams) + ": " + msg); }
		public void WriteFatal(string msg) { Fatal(null, msg); }
		public void WriteFatal(string msg, string className, string methodName) { Fatal(null, Where(className, methodName, "") + ": " + msg); }
		public void WriteFatal(string msg, string className, string methodName, string methodParams) { Fatal(null, Where(className, methodName, methodParams) + ": " + msg); }

		public void WriteInfo(string msg) { Info(msg); }
		public void WriteInfo(string msg, string methodParams) { Info(msg + " (" + methodParams + ")"); }
		public void WriteInfo(string msg, string className, string methodName) { Info(Where(className, methodName, "") + ": " + msg); }
		public void WriteInfo(string msg, string className, string methodName, string methodParams) { Info(Where(className, methodName, methodParams) + ": " + msg); }

		/// <summary>
		/// Writes the message whatever the level switches say.
		/// </summary>
		public void WriteToLog(string msg) { logger.Info(msg); }
		/// <summary>
		/// Like WriteToLog, this writes at Info level and ignores every flag.
		/// </summary>
		public void Write(string msg) { WriteToLog(msg); }

		public void WriteTrace(string msg) { Trace(msg); }
		public void WriteTrace(string msg, string methodParams) { Trace(msg + " (" + methodParams + ")"); }
		public void WriteTrace(string msg, string className, string methodName) { Trace(Where(className, methodName, "") + ": " + msg); }
		public void WriteTrace(string msg, string className, string methodName, string methodParams) { Trace(Where(className, methodName, methodParams) + ": " + msg); }

		public void WriteWarn(string msg) { Warn(msg); }
		public void WriteWarn(string msg, string methodParams) { Warn(msg + " (" + methodParams + ")"); }
		public void WriteWarn(string msg, string className, string methodName) { Warn(Where(className, methodName, "") + ": " + msg); }
		public void WriteWarn(string msg, string className, string methodName, string methodParams) { Warn(Where(className, methodName, methodParams) + ": " + msg); }

		/// <summary>
		/// Zips this application's logs, and with includeDbworks the host's logs in the DBWorks
		/// folder beside them, into one archive in the temp folder; returns its full name.
		/// </summary>
		public string ZipLogs(string applicationName, bool includeDbworks)
		{
			// The archive name carries the time to the second, e.g. applicationName "Tool" gives
			// Tool_Logs_ followed by yyyyMMdd_HHmmss and ".zip".
			string zipFile = Path.Combine(Path.GetTempPath(), applicationName + "_Logs_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".zip");
			// DBWorks is a sibling of the Logs folder, under the same parent folder.
			string dbworks = Path.Combine(Path.GetDirectoryName(LogFolder), "DBWorks");
			// The flush makes sure entries NLog has not yet written are in the files before they
			// are read.
			factory.Flush();
			using (ZipArchive zip = ZipFile.Open(zipFile, ZipArchiveMode.Create))
			{
				// The match is on applicationName, not AsmName, so this collects the files of
				// whichever logger wrote under that name.
				foreach (string file in Directory.GetFiles(LogFolder, applicationName + "_*.log"))
				{
					zip.CreateEntryFromFile(file, Path.GetFileName(file));
				}
				// When includeDbworks is false or the folder is missing, the empty array adds no
				// entries.
				foreach (string file in includeDbworks && Directory.Exists(dbworks) ? Directory.GetFiles(dbworks) : new string[0])
				{
					// The host's files go into a DBWorks folder inside the archive, so their names
					// cannot clash with the add-in's logs.
					zip.CreateEntryFromFile(file, "DBWorks/" + Path.GetFileName(file));
				}
			}
			return zipFile;
		}
	}
}
