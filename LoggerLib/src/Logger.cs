using System;
using System.IO;
using log4net;
using log4net.Appender;
using log4net.Layout;
using log4net.Repository.Hierarchy;

namespace LoggerLib
{
    public class Logger
    {
        public Action<string> MessageReceived;
        /// <summary>
        /// Logs the message to the log file. Will also fire the MessageReceived event
        /// notifying subscribers an event occured.
        /// </summary>
        /// <param name="message">The message to log</param>
        /// <returns>The message with a timestamp and version prepended</returns>
        public string Log(string message)
        {
            // Subscribers receive the raw message without the timestamp or version, and before it
            // is written, so a subscriber that throws stops the file write.
            MessageReceived?.Invoke(message);
            // For example, "2024-01-05 09:03:07.042 - Version: 1.2 - Started", with milliseconds
            // always three digits.
            var result = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " - Version: " + Version + " - " + message;
            _log.Info(result);
            return result;
        }

        public static void AdhocLog(string fileName, string message)
        {
            var logDirectory = GetLogPath();
            if (!Directory.Exists(logDirectory))
            {
                Directory.CreateDirectory(logDirectory);
            }
            // The file is created if missing. No newline or timestamp is added, so callers must
            // supply their own.
            File.AppendAllText(logDirectory + @"\" + fileName, message);
        }

        private static ILog _log;
        private readonly string Version;

        public Logger(string version)
        {
            Setup();
            Version = version;
        }

        /// <summary>
        /// The folder with all the logs for the Maintenance Service
        /// </summary>
        public static string GetLogPath()
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) +
                   @"\PaymentProcessingPartners\Log\MaintenanceService";
        }

        /// <summary>
        /// Programmatically initialize log4net
        /// </summary>
        public void Setup()
        {
            // The root is shared by the whole process, so only the first Logger adds the appender
            if (_log != null)
            {
                return;
            }

            var hierarchy = (Hierarchy)LogManager.GetRepository();

            var patternLayout = new PatternLayout
            {
                ConversionPattern = "%-5level %logger - %message%newline"
            };
            patternLayout.ActivateOptions();

            // The size-rolled file plus 10 backups of 10MB keeps at most about 110MB of logs. The
            // minimal lock opens the file only for each write, so other processes can append
            // between writes.
            RollingFileAppender roller = new RollingFileAppender
            {
                AppendToFile = true,
                File = string.Format(@"{0}\MaintenanceService.log", GetLogPath()),
                Layout = patternLayout,
                MaxSizeRollBackups = 10,
                MaximumFileSize = "10MB",
                RollingStyle = RollingFileAppender.RollingMode.Size,
                StaticLogFileName = true,
                ImmediateFlush = true,
                LockingModel = new FileAppender.MinimalLock()
            };
            // This must run after all properties are set, because the appender opens its file from
            // them here.
            roller.ActivateOptions();
            hierarchy.Root.AddAppender(roller);

            hierarchy.Root.Level = log4net.Core.Level.Info;
            hierarchy.Configured = true;

            _log = LogManager.GetLogger("MaintenanceService");
        }
    }
}
