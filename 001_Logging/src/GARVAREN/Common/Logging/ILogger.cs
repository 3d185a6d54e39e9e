/*
 * Defines the logging surface shared by the per-assembly loggers and by LoggingMediator, which
 * implements it by forwarding each member unchanged to one chosen logger. The members fall into
 * log-retention and options settings, level switches, trace start and end markers, and a write
 * family per level. Each write family has overloads that add parameter text, class and method
 * names, or both.
 */
using System;

namespace GARVAREN.Common.Logging
{
	public interface ILogger
	{
		/// <summary>
		/// The mediator files each logger under this value upper-cased at registration, and
		/// changing it later does not move that dictionary entry.
		/// </summary>
		string AsmName { get; set; }
		string FullLogFileName { get; }
		int LogDays { get; }
		string LogFolder { get; }

		/// <summary>
		/// Levels are switched in pairs, and the mediator applies a switch only to the one logger
		/// it resolves for that call.
		/// </summary>
		void DisableDebugAndTraceLogging();
		void DisableErrorAndFatalLogging();
		void DisableInfoAndWarningLogging();
		void EnableDebugAndTraceLogging();
		void EnableErrorAndFatalLogging();
		void EnableInfoAndWarningLogging();
		bool IsDebugEnabled();
		bool IsInfoEnabled();
		void RemoveOldLogs();
		void SaveLogOptionsToFile();
		void SetInitialLogDays();
		void SetLogDays(int setDays);
		void SetLogOptionsFile(string folder);
		/// <summary>
		/// Through the mediator, className also picks the target logger, either by its whole value
		/// or by the part before its first dot.
		/// </summary>
		void TraceEnd(string className, string methodName);
		void TraceEnd(string className, string methodName, object[] parameters);
		void TraceEnd(string className, string methodName, string methodParams);
		void TraceStart(string className, string methodName);
		void TraceStart(string className, string methodName, object[] parameters);
		void TraceStart(string className, string methodName, string methodParams);
		void WriteDebug(string msg);
		void WriteDebug(string msg, string methodParams);
		void WriteDebug(string msg, string className, string methodName);
		void WriteDebug(string msg, string className, string methodName, string methodParams);
		void WriteError(Exception ex, string msg);
		void WriteError(Exception ex, string msg, string methodParams);
		void WriteError(Exception ex, string msg, string className, string methodName);
		/// <summary>
		/// Same as the overload above but with msg before ex; the mediator forwards each order to
		/// the overload with the same order.
		/// </summary>
		void WriteError(string msg, Exception ex, string className, string methodName);
		void WriteError(Exception ex, string msg, string className, string methodName, string methodParams);
		void WriteError(string msg);
		void WriteError(string msg, string className, string methodName);
		void WriteError(string msg, string className, string methodName, string methodParams);
		void WriteFatal(Exception ex, string msg);
		void WriteFatal(Exception ex, string msg, string methodParams);
		void WriteFatal(Exception ex, string msg, string className, string methodName);
		void WriteFatal(string msg, Exception ex, string className, string methodName);
		void WriteFatal(Exception ex, string msg, string className, string methodName, string methodParams);
		void WriteFatal(string msg);
		void WriteFatal(string msg, string className, string methodName);
		void WriteFatal(string msg, string className, string methodName, string methodParams);
		void WriteInfo(string msg);
		void WriteInfo(string msg, string methodParams);
		void WriteInfo(string msg, string className, string methodName);
		void WriteInfo(string msg, string className, string methodName, string methodParams);
		void WriteToLog(string msg);
		void WriteTrace(string msg);
		void WriteTrace(string msg, string methodParams);
		void WriteTrace(string msg, string className, string methodName);
		void WriteTrace(string msg, string className, string methodName, string methodParams);
		void WriteWarn(string msg);
		void WriteWarn(string msg, string methodParams);
		void WriteWarn(string msg, string className, string methodName);
		void WriteWarn(string msg, string className, string methodName, string methodParams);

		void Write(string msg);
		/// <summary>
		/// Through the mediator, applicationName also selects the logger, and an empty string comes
		/// back when none resolves.
		/// </summary>
		string ZipLogs(string applicationName, bool includeDbworks);
	}


}
