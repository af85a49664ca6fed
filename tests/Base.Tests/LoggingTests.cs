/*
 * Checks against the real log file that Logging writes Info and Error messages and drops Debug
 * while debug logging is off. It also checks that a debug-level exception is written when
 * debugCheck is false, and that Debug is written once enabled. A fresh GUID marker separates this
 * run's lines from older content of the same file.
 */
using System;
using System.IO;
using System.Linq;
using log4net;
using log4net.Appender;
using Solnoto;
using Xunit;

namespace Base.Tests
{
    public class LoggingTests
    {
        [Fact]
        public void WritesAtTheEnabledLevelsOnly()
        {
            var marker = Guid.NewGuid().ToString("N");
            Logging.DebugLoggingEnabled = false;
            Logging.Debug("{0} debug while disabled", marker);
            Logging.Info("{0} info", marker);
            Logging.Log(marker + " error", Logging.LogLevel.Err);
            Logging.LogException(new InvalidOperationException(marker + " forced"), "retry", Logging.LogLevel.Debug, false);
            Logging.DebugLoggingEnabled = true;
            Logging.Debug("{0} debug while enabled", marker);
            Logging.DebugLoggingEnabled = false;

            // Single fails unless exactly one file appender is attached. The Log calls above have
            // attached it by this point.
            var file = LogManager.GetRepository(typeof(Logging).Assembly).GetAppenders().OfType<FileAppender>().Single().File;
            var lines = File.ReadAllLines(file).Where(l => l.Contains(marker)).ToList();

            Assert.DoesNotContain(lines, l => l.Contains("debug while disabled"));
            Assert.Contains(lines, l => l.Contains("INFO") && l.Contains(marker + " info"));
            Assert.Contains(lines, l => l.Contains("ERROR") && l.Contains(marker + " error"));
            Assert.Contains(lines, l => l.Contains("retry") && l.Contains(marker + " forced"));
            Assert.Contains(lines, l => l.Contains("DEBUG") && l.Contains("debug while enabled"));
        }
    }
}
