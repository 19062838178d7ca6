/*
 * Checks the logger through what it does: Log hands the raw message to MessageReceived, returns it
 * stamped with millisecond time and the constructor's version, and writes that line into
 * MaintenanceService.log under GetLogPath, while AdhocLog appends text as given.
 */
using System;
using System.IO;
using LoggerLib;
using Xunit;

namespace Tests
{
    public class LoggerTests
    {
        [Fact]
        public void LogHandsOnTheMessageAndWritesTheStampedLine()
        {
            var logger = new Logger("9.8.7");
            string received = null;
            logger.MessageReceived += raw => received = raw;
            // A fresh Guid makes the message unique, so the Contains check on the shared log file
            // can only match this run's line.
            var message = "Started " + Guid.NewGuid();

            var line = logger.Log(message);

            Assert.Equal(message, received);
            Assert.Matches(@"^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d\.\d{3} - Version: 9\.8\.7 - " + message + "$", line);
            Assert.Contains(line, File.ReadAllText(Path.Combine(Logger.GetLogPath(), "MaintenanceService.log")));
        }

        [Fact]
        public void AdhocLogAppendsTheMessageAsItIs()
        {
            var fileName = Guid.NewGuid() + ".log";
            var path = Path.Combine(Logger.GetLogPath(), fileName);

            Logger.AdhocLog(fileName, "first");
            Logger.AdhocLog(fileName, " second");

            Assert.Equal("first second", File.ReadAllText(path));
            File.Delete(path);
        }
    }
}
