using System;
using System.IO;
using GARVAREN.Common.Logging;
using Xunit;

public class LoggingTests
{
    private static string NewAppName()
    {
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

        mediator.WriteInfo("routed info", app + ".SomeClass", "Run");
        mediator.TraceStart(app + ".SomeClass", "Run");
        mediator.EnableDebugAndTraceLogging();
        mediator.TraceStart(app + ".SomeClass", "Walk");
        mediator.DisableInfoAndWarningLogging();
        mediator.WriteWarn("muted warning", app + ".SomeClass", "Run");

        string text = File.ReadAllText(logger.FullLogFileName);
        Assert.Contains("routed info", text);
        Assert.Contains("START " + app + ".SomeClass.Walk", text);
        Assert.DoesNotContain("START " + app + ".SomeClass.Run", text);
        Assert.DoesNotContain("muted warning", text);
        Assert.False(File.Exists(other.FullLogFileName));
    }

    [Fact]
    public void OptionsFileKeepsTheSwitchesAndRetentionAndOldLogsAreRemoved()
    {
        string app = NewAppName();
        string folder = Path.Combine(Path.GetTempPath(), "mwerp-tests", app);
        GARVAREN_Logger_NLOG logger = new GARVAREN_Logger_NLOG(app);
        logger.SetLogOptionsFile(folder);
        logger.EnableDebugAndTraceLogging();
        logger.DisableInfoAndWarningLogging();
        logger.SetLogDays(3);
        logger.SaveLogOptionsToFile();

        GARVAREN_Logger_NLOG reread = new GARVAREN_Logger_NLOG(app);
        reread.SetLogOptionsFile(folder);
        Assert.True(reread.IsDebugEnabled());
        Assert.False(reread.IsInfoEnabled());
        Assert.Equal(3, reread.LogDays);

        Directory.CreateDirectory(reread.LogFolder);
        string oldLog = Path.Combine(reread.LogFolder, app + "_20000101.log");
        string newLog = Path.Combine(reread.LogFolder, app + "_29990101.log");
        File.WriteAllText(oldLog, "old");
        File.WriteAllText(newLog, "new");
        File.SetLastWriteTime(oldLog, DateTime.Now.AddDays(-4));
        reread.RemoveOldLogs();
        Assert.False(File.Exists(oldLog));
        Assert.True(File.Exists(newLog));
        File.Delete(newLog);
    }
}
