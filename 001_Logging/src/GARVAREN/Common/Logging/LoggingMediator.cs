/*
 * Routes every ILogger call to one of several registered loggers, so callers use one object while
 * output goes to the logger of the assembly involved. Loggers are kept in a dictionary keyed by
 * upper-cased AsmName. Each public member resolves its target through GetLogger and remembers that
 * choice for the next call. GetLogger tries the class or application name it was given, then the
 * assembly of the first calling frame outside this class, then the last logger used. When nothing
 * resolves, property getters answer from a private "OTHER" logger, void members do nothing, and
 * the queries return false or an empty string.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;

namespace GARVAREN.Common.Logging
{
	internal class LoggingMediator : ILoggingMediator
	{
		/// <summary>
		/// Holds the most recently registered, selected or resolved logger and is the last fallback
		/// of GetLogger. Once any logger is registered it never returns to null, because only
		/// non-null loggers are ever assigned to it.
		/// </summary>
		private ILogger lastLog;
		/// <summary>
		/// Only the property getters read this logger, and only while no logger can be resolved; no
		/// write or setting call reaches it.
		/// </summary>
		private ILogger mediationLogger;

		/// <summary>
		/// Keys are AsmName upper-cased at registration time, so a lookup matches regardless of
		/// case as long as it also upper-cases.
		/// </summary>
		private Dictionary<string, ILogger> _loggers = new Dictionary<string, ILogger>();
		public Dictionary<string, ILogger> Loggers { get { return _loggers; } }

		/// <summary>
		/// Created here so that the fallback exists before the first RegisterLogger, with debug and
		/// trace already enabled on it.
		/// </summary>
		public LoggingMediator()
		{
			mediationLogger = new GARVAREN_Logger_NLOG("OTHER");
			mediationLogger.EnableDebugAndTraceLogging();
		}

		/// <summary>
		/// Adds the logger unless its upper-cased AsmName is already a key, and makes it current
		/// either way. Example: registering A with AsmName "Foo" and then B with "foo" keeps A
		/// under "FOO", while lastLog becomes B, so unlabelled calls go to B. A null logger throws
		/// at AsmName before anything changes.
		/// </summary>
		public void RegisterLogger(ILogger logger)
		{
			if (!Loggers.ContainsKey(logger.AsmName.ToUpper()))
			{
				Loggers.Add(logger.AsmName.ToUpper(), logger);
			}

			lastLog = logger;
		}

		/// <summary>
		/// Makes the logger registered under applicationName (any case) current. An unknown name
		/// leaves the current logger as it was, and a null name throws at ToUpper.
		/// </summary>
		public void SetLogger(string applicationName)
		{
			if (Loggers.ContainsKey(applicationName.ToUpper()))
			{
				lastLog = Loggers[applicationName.ToUpper()];
			}
		}

		private ILogger GetLogger(string asmName, string methodName)
		{
			return GetLogger(asmName, methodName, null);
		}

		/// <summary>
		/// Resolves the target in three steps and stores any non-null result in lastLog, so the
		/// next call that cannot be placed by name or by stack goes to the same logger. It returns
		/// null only when nothing matches and no logger has ever been registered.
		/// </summary>
		private ILogger GetLogger(string asmName, string methodName, string[] param)
		{
			ILogger log = null;

			// Most members pass an empty name, so they skip straight to the stack-based guess.
			if (!string.IsNullOrEmpty(asmName) && !string.IsNullOrWhiteSpace(asmName))
			{
				log = GetLoggerByName(asmName);
			}
			// A name that matches nothing, counting its first segment and the alias, falls through
			// to the caller's assembly.
			if (log == null)
			{
				log = GuessLogger();
			}

			if (log == null)
			{
				// Last resort: keep writing to whichever logger was used or registered last.
				log = lastLog;
			}

			if (log != null)
			{
				lastLog = log;
			}

			return log;
		}
		/// <summary>
		/// Looks up the full name first, then the part before the first dot; when both exist, the
		/// prefix result replaces the exact one. Example: "MWEngineeringChange.Views.Main" misses
		/// exactly, so "MWEngineeringChange" is tried next. If that is also absent, the alias check
		/// maps it to the "MWEC" entry.
		/// </summary>
		private ILogger GetLoggerByName(string asmName)
		{
			ILogger log = null;

			if (Loggers.ContainsKey(asmName.ToUpper()))
			{
				log = Loggers[asmName.ToUpper()];
			}

			// A dot at position 0 does not count, so a name such as ".x" is only tried whole.
			if (asmName.IndexOf('.') > 0)
			{
				// asmName itself is overwritten, so the alias check below sees the prefix rather
				// than the full name.
				asmName = asmName.Substring(0, asmName.IndexOf("."));

				if (Loggers.ContainsKey(asmName.ToUpper()))
				{
					log = Loggers[asmName.ToUpper()];
				}

			}

			if (log == null)
			{
				// Alias used only when both the exact and the prefix lookups failed: a first
				// segment of MWEngineeringChange, in any case, maps to the logger registered as
				// MWEC.
				if (asmName.ToUpper() == "MWENGINEERINGCHANGE")
				{
					if (Loggers.ContainsKey("MWEC"))
					{
						log = Loggers["MWEC"];
					}
				}
			}

			return log;
		}
		/// <summary>
		/// Finds the assembly of the nearest caller outside this class and looks up its logger by
		/// the part of the assembly name before the first dot. Frames of LoggingMediator, such as
		/// GetLogger and the public member, are skipped. Frames with no method or declaring type
		/// are ignored.
		/// </summary>
		private ILogger GuessLogger()
		{
			ILogger log = null;

			// The first frame outside this class names the assembly of the add-in that called in.
			Assembly entryCallingAsm = new StackTrace().GetFrames().Select(f => f.GetMethod()?.DeclaringType).FirstOrDefault(t => t != null && t != typeof(LoggingMediator))?.Assembly;
			// The assembly is null when every frame belongs to this class or has no declaring
			// type, and the guess then yields nothing.
			if (entryCallingAsm != null)
			{
				string asmName = entryCallingAsm.GetName().Name;

				// After trimming, GetLoggerByName receives a dot-free name, so only its exact
				// lookup and its alias check apply. Example: assembly "Foo.Core" is looked up as
				// "Foo".
				if (asmName.Contains("."))
				{
					asmName = asmName.Substring(0, asmName.IndexOf("."));
				}

				log = GetLoggerByName(asmName);
			}

			return log;
		}


		/// <summary>
		/// Reading or writing this property resolves a logger and so also updates lastLog. A set
		/// with nothing resolved is dropped, and a set never rekeys the dictionary entry.
		/// </summary>
		public string AsmName 
		{ 
			get 
			{ 
				ILogger log = GetLogger("", "AsmName.Get");

				if (log == null)
				{
					return mediationLogger.AsmName;
				}
				else
				{
					return log.AsmName;
				}
			} 
			set 
			{
				ILogger log = GetLogger("", "AsmName.Set");
				if (log != null)
				{
					log.AsmName = value;
				}
			} 
		}
		/// <summary>
		/// Like the other getters, this reports the OTHER logger's value only when no logger
		/// resolves, which happens only before any registration.
		/// </summary>
		public string FullLogFileName 
		{ 
			get
			{
				ILogger log = GetLogger("", "FullLogFileName");

				if (log == null)
				{
					return mediationLogger.FullLogFileName;
				}
				else
				{
					return log.FullLogFileName;
				}
			} 
		}
		public int LogDays 
		{
			get
			{
				ILogger log = GetLogger("", "LogDays");

				if (log == null)
				{
					return mediationLogger.LogDays;
				}
				else
				{
					return log.LogDays;
				}
			}
		}
		public string LogFolder 
		{ 
			get 
			{
				ILogger log = GetLogger("", "LogFolder");

				if (log == null)
				{
					return mediationLogger.LogFolder;
				}
				else
				{
					return log.LogFolder;
				}
			}
		}

		/// <summary>
		/// Setting members resolve by caller stack or lastLog and change that one logger only;
		/// other registered loggers keep their settings.
		/// </summary>
		public void DisableDebugAndTraceLogging()
		{
			ILogger log = GetLogger("", "DisableDebugAndTraceLogging");
			if (log != null)
			{
				log.DisableDebugAndTraceLogging();
			}
		}

		public void DisableErrorAndFatalLogging()
		{
			ILogger log = GetLogger("", "DisableErrorAndFatalLogging");
			if (log != null)
			{
				log.DisableErrorAndFatalLogging();
			}
		}

		public void DisableInfoAndWarningLogging()
		{
			ILogger log = GetLogger("", "DisableInfoAndWarningLogging");
			if (log != null)
			{
				log.DisableInfoAndWarningLogging();
			}
		}

		public void EnableDebugAndTraceLogging()
		{
			ILogger log = GetLogger("", "EnableDebugAndTraceLogging");
			if (log != null)
			{
				log.EnableDebugAndTraceLogging();
			}
		}

		public void EnableErrorAndFatalLogging()
		{
			ILogger log = GetLogger("", "EnableErrorAndFatalLogging");
			if (log != null)
			{
				log.EnableErrorAndFatalLogging();
			}
		}

		public void EnableInfoAndWarningLogging()
		{
			ILogger log = GetLogger("", "EnableInfoAndWarningLogging");
			if (log != null)
			{
				log.EnableInfoAndWarningLogging();
			}
		}

		/// <summary>
		/// Returns false only when no logger resolves, which can happen only before any
		/// registration.
		/// </summary>
		public bool IsDebugEnabled()
		{
			ILogger log = GetLogger("", "IsDebugEnabled");

			if (log != null)
			{
				return log.IsDebugEnabled();
			}

			return false;
		}

		public bool IsInfoEnabled()
		{
			ILogger log = GetLogger("", "IsInfoEnabled");

			if (log != null)
			{
				return log.IsInfoEnabled();
			}

			return false;
		}

		public void RemoveOldLogs()
		{
			ILogger log = GetLogger("", "RemoveOldLogs");

			if (log != null)
			{
				log.RemoveOldLogs();
			}
		}

		public void SaveLogOptionsToFile()
		{
			ILogger log = GetLogger("", "SaveLogOptionsToFile");

			if (log != null)
			{
				log.SaveLogOptionsToFile();
			}
		}

		public void SetInitialLogDays()
		{
			ILogger log = GetLogger("", "SetInitialLogDays");

			if (log != null)
			{
				log.SetInitialLogDays();
			}
		}

		public void SetLogDays(int setDays)
		{
			ILogger log = GetLogger("", "SetLogDays");

			if (log != null)
			{
				log.SetLogDays(setDays);
			}
		}

		public void SetLogOptionsFile(string folder)
		{
			ILogger log = GetLogger("", "SetLogOptionsFile");

			if (log != null)
			{
				log.SetLogOptionsFile(folder);
			}
		}

		/// <summary>
		/// className doubles as the lookup name, so a class name whose first dot-separated segment
		/// is a registered name reaches that logger. Blank names fall back to the stack guess.
		/// </summary>
		public void TraceEnd(string className, string methodName)
		{
			ILogger log = GetLogger(className, "TraceEnd", new string[] { methodName });
			if (log != null)
			{
				log.TraceEnd(className, methodName);
			}
		}

		public void TraceEnd(string className, string methodName, object[] parameters)
		{
			ILogger log = GetLogger(className, "TraceEnd", new string[] { methodName });
			if (log != null)
			{
				log.TraceEnd(className, methodName, parameters);
			}
		}

		public void TraceEnd(string className, string methodName, string methodParams)
		{
			ILogger log = GetLogger(className, "TraceEnd", new string[] { methodName });
			if (log != null)
			{
				log.TraceEnd(className, methodName, methodParams);
			}
		}

		public void TraceStart(string className, string methodName)
		{
			ILogger log = GetLogger(className, "TraceStart", new string[] { methodName });
			if (log != null)
			{
				log.TraceStart(className, methodName);
			}
		}

		public void TraceStart(string className, string methodName, object[] parameters)
		{
			ILogger log = GetLogger(className, "TraceStart", new string[] { methodName });
			if (log != null)
			{
				log.TraceStart(className, methodName, parameters);
			}
		}

		public void TraceStart(string className, string methodName, string methodParams)
		{
			ILogger log = GetLogger(className, "TraceStart", new string[] { methodName });
			if (log != null)
			{
				log.TraceStart(className, methodName, methodParams);
			}
		}

		/// <summary>
		/// Calls without a class name are routed by the calling assembly or, failing that, by the
		/// last logger used.
		/// </summary>
		public void Write(string msg)
		{
			ILogger log = GetLogger("", "Write");
			if (log != null)
			{
				log.Write(msg);
			}
		}

		public void WriteDebug(string msg)
		{
			ILogger log = GetLogger("", "WriteDebug");
			if (log != null)
			{
				log.WriteDebug(msg);
			}
		}

		public void WriteDebug(string msg, string methodParams)
		{
			ILogger log = GetLogger("", "WriteDebug");
			if (log != null)
			{
				log.WriteDebug(msg, methodParams);
			}
		}

		public void WriteDebug(string msg, string className, string methodName)
		{
			ILogger log = GetLogger(className, "WriteDebug", new string[] { methodName });
			if (log != null)
			{
				log.WriteDebug(msg, className, methodName);
			}
		}


		public void WriteDebug(string msg, string className, string methodName, string methodParams)
		{
			ILogger log = GetLogger(className, "WriteDebug", new string[] { methodName });
			if (log != null)
			{
				log.WriteDebug(msg, className, methodName, methodParams);
			}
		}

		public void WriteError(Exception ex, string msg)
		{
			ILogger log = GetLogger("", "WriteError");
			if (log != null)
			{
				log.WriteError(ex, msg);
			}
		}

		public void WriteError(Exception ex, string msg, string methodParams)
		{
			ILogger log = GetLogger("", "WriteError");
			if (log != null)
			{
				log.WriteError(ex, msg, methodParams);
			}
		}

		public void WriteError(Exception ex, string msg, string className, string methodName)
		{
			ILogger log = GetLogger(className, "WriteError", new string[] { methodName });
			if (log != null)
			{
				log.WriteError(ex, msg, className, methodName);
			}
		}


		/// <summary>
		/// Each exception-argument order is forwarded to the overload with the same order.
		/// </summary>
		public void WriteError(string msg, Exception ex, string className, string methodName)
		{
			ILogger log = GetLogger(className, "WriteError", new string[] { methodName });
			if (log != null)
			{
				log.WriteError(msg, ex, className, methodName);
			}
		}

		public void WriteError(Exception ex, string msg, string className, string methodName, string methodParams)
		{
			ILogger log = GetLogger(className, "WriteError", new string[] { methodName });
			if (log != null)
			{
				log.WriteError(ex, msg, className, methodName, methodParams);
			}
		}

		public void WriteError(string msg)
		{
			ILogger log = GetLogger("", "WriteError");
			if (log != null)
			{
				log.WriteError(msg);
			}
		}

		public void WriteError(string msg, string className, string methodName)
		{
			ILogger log = GetLogger(className, "WriteError", new string[] { methodName });
			if (log != null)
			{
				log.WriteError(msg, className, methodName);
			}
		}

		public void WriteError(string msg, string className, string methodName, string methodParams)
		{
			ILogger log = GetLogger(className, "WriteError", new string[] { methodName });
			if (log != null)
			{
				log.WriteError(msg, className, methodName, methodParams);
			}
		}

		public void WriteFatal(Exception ex, string msg)
		{
			ILogger log = GetLogger("", "WriteFatal");
			if (log != null)
			{
				log.WriteFatal(ex, msg);
			}
		}
		public void WriteFatal(Exception ex, string msg, string methodParams)
		{
			ILogger log = GetLogger("", "WriteFatal");
			if (log != null)
			{
				log.WriteFatal(ex, msg, methodParams);
			}
		}
		public void WriteFatal(Exception ex, string msg, string className, string methodName)
		{
			ILogger log = GetLogger(className, "WriteFatal", new string[] { methodName });
			if (log != null)
			{
				log.WriteFatal(ex, msg, className, methodName);
			}
		}


		public void WriteFatal(string msg, Exception ex, string className, string methodName)
		{
			ILogger log = GetLogger(className, "WriteFatal", new string[] { methodName });
			if (log != null)
			{
				log.WriteFatal(msg, ex, className, methodName);
			}
		}

		public void WriteFatal(Exception ex, string msg, string className, string methodName, string methodParams)
		{
			ILogger log = GetLogger(className, "WriteFatal", new string[] { methodName });
			if (log != null)
			{
				log.WriteFatal(ex, msg, className, methodName, methodParams);
			}
		}
		public void WriteFatal(string msg)
		{
			ILogger log = GetLogger("", "WriteFatal");
			if (log != null)
			{
				log.WriteFatal(msg);
			}
		}

		public void WriteFatal(string msg, string className, string methodName)
		{
			ILogger log = GetLogger(className, "WriteFatal", new string[] { methodName });
			if (log != null)
			{
				log.WriteFatal(msg, className, methodName);
			}
		}

		public void WriteFatal(string msg, string className, string methodName, string methodParams)
		{
			ILogger log = GetLogger(className, "WriteFatal", new string[] { methodName });
			if (log != null)
			{
				log.WriteFatal(msg, className, methodName, methodParams);
			}
		}

		public void WriteInfo(string msg)
		{
			ILogger log = GetLogger("", "WriteInfo");
			if (log != null)
			{
				log.WriteInfo(msg);
			}
		}

		public void WriteInfo(string msg, string methodParams)
		{
			ILogger log = GetLogger("", "WriteInfo");
			if (log != null)
			{
				log.WriteInfo(msg, methodParams);
			}
		}

		public void WriteInfo(string msg, string className, string methodName)
		{
			ILogger log = GetLogger(className, "WriteInfo", new string[] { methodName });
			if (log != null)
			{
				log.WriteInfo(msg, className, methodName);
			}
		}


		public void WriteInfo(string msg, string className, string methodName, string methodParams)
		{
			ILogger log = GetLogger(className, "WriteInfo", new string[] { methodName });
			if (log != null)
			{
				log.WriteInfo(msg, className, methodName, methodParams);
			}
		}

		public void WriteToLog(string msg)
		{
			ILogger log = GetLogger("", "WriteToLog");
			if (log != null)
			{
				log.WriteToLog(msg);
			}
		}

		public void WriteTrace(string msg)
		{
			ILogger log = GetLogger("", "WriteTrace");
			if (log != null)
			{
				log.WriteTrace(msg);
			}
		}

		public void WriteTrace(string msg, string methodParams)
		{
			ILogger log = GetLogger("", "WriteTrace");
			if (log != null)
			{
				log.WriteTrace(msg, methodParams);
			}
		}

		public void WriteTrace(string msg, string className, string methodName)
		{
			ILogger log = GetLogger(className, "WriteTrace", new string[] { methodName });
			if (log != null)
			{
				log.WriteTrace(msg, className, methodName);
			}
		}

		public void WriteTrace(string msg, string className, string methodName, string methodParams)
		{
			ILogger log = GetLogger(className, "WriteTrace", new string[] { methodName });
			if (log != null)
			{
				log.WriteTrace(msg, className, methodName, methodParams);
			}
		}

		public void WriteWarn(string msg)
		{
			ILogger log = GetLogger("", "WriteWarn");
			if (log != null)
			{
				log.WriteWarn(msg);
			}
		}

		public void WriteWarn(string msg, string methodParams)
		{
			ILogger log = GetLogger("", "WriteWarn");
			if (log != null)
			{
				log.WriteWarn(msg, methodParams);
			}
		}

		public void WriteWarn(string msg, string className, string methodName)
		{
			ILogger log = GetLogger(className, "WriteWarn", new string[] { methodName });
			if (log != null)
			{
				log.WriteWarn(msg, className, methodName);
			}
		}

		public void WriteWarn(string msg, string className, string methodName, string methodParams)
		{
			ILogger log = GetLogger(className, "WriteWarn", new string[] { methodName });
			if (log != null)
			{
				log.WriteWarn(msg, className, methodName, methodParams);
			}
		}

		/// <summary>
		/// applicationName both selects the logger and is passed on to it, and an empty string
		/// comes back when no logger resolves.
		/// </summary>
		public string ZipLogs(string applicationName, bool includeDbworks)
		{
			ILogger log = GetLogger(applicationName, "ZipLogs");
			if (log != null)
			{
				return log.ZipLogs(applicationName, includeDbworks);
			}

			return "";
		}
	}
}
