/*
 * Tests the NLog-based logger through LoggingMediator: routing by the class name's prefix, the
 * level switches, and removal of old log files. Each test uses a fresh app name so its log files
 * are its own.
 */
using System;
using System.IO;
using GARVAREN.Common.Logging;
using Xunit;

public class LoggingTests
{
    private static string NewAppName()
    {
        // "T" followed by the first 10 hex digits of a new GUID, upper-cased, such as
        // "T3F9A0C21BE".
        return "T" + Guid.NewGuid().ToString("N").Substring(0, 10).ToUpper();
    }

    [Fact]
    public void MediatorRoutesANamedClassToItsLoggerAndHonoursTheLevelSwitches()
    {
        string app = NewAppName();
        LoggingMediator mediator = new LoggingMediator();
        GARVAREN_Logger_NLOG other = new GARVAREN_Logger_NLOG(NewAppName());
        GARVAREN_Logger_NLOG logger = new GARVAREN_Logger_NLOG(app);
        mediator.RegisterLogger(logger);
        mediator.RegisterLogger(other);

        // The class name starts with app, so this reaches logger and not other.
        mediator.WriteInfo("routed info", app + ".SomeClass", "Run");
        // Trace is still off here, so this START line is never written; only Walk's is.
        mediator.TraceStart(app + ".SomeClass", "Run");
        mediator.EnableDebugAndTraceLogging();
        mediator.TraceStart(app + ".SomeClass", "Walk");
        // After this the warning below is dropped, although info had been written earlier.
        mediator.DisableInfoAndWarningLogging();
        mediator.WriteWarn("muted warning", app + ".SomeClass", "Run");

        string text = File.ReadAllText(logger.FullLogFileName);
        Assert.Contains("routed info", text);
        Assert.Contains("START " + app + ".SomeClass.Walk", text);
        Assert.DoesNotContain("START " + app + ".SomeClass.Run", text);
        Assert.DoesNotContain("muted warning", text);
        // other never gets a message, so its log file is never created.
        Assert.False(File.Exists(other.FullLogFileName));
    }

    [Fact]
    public void LogsOlderThanTheRetentionAreRemoved()
    {
        string app = NewAppName();
        GARVAREN_Logger_NLOG logger = new GARVAREN_Logger_NLOG(app);
        logger.SetLogDays(3);
        Directory.CreateDirectory(logger.LogFolder);
        string oldLog = Path.Combine(logger.LogFolder, app + "_20000101.log");
        string newLog = Path.Combine(logger.LogFolder, app + "_29990101.log");
        File.WriteAllText(oldLog, "old");
        File.WriteAllText(newLog, "new");
        // The old file's write time is pushed to 4 days back, past the 3-day retention. The new
        // file keeps its fresh write time and a far-future date in its name.
        File.SetLastWriteTime(oldLog, DateTime.Now.AddDays(-4));
        logger.RemoveOldLogs();
        Assert.False(File.Exists(oldLog));
        Assert.True(File.Exists(newLog));
        File.Delete(newLog);
    }
}
