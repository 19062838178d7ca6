using System;
using LoggerLib;
using UpdaterLib;

namespace Example
{
    /// <summary>
    /// Logs each updatable product found in the registry, as the maintenance service does
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            var logger = new Logger("1.0.0");
            logger.MessageReceived += Console.WriteLine;

            foreach (var updater in new Updater().GetUpdatersFromRegistry())
            {
                logger.Log($"{updater.Name}: updater {updater.Path}, current version {updater.CurrentVersion}, offered version {updater.Version}");
            }
        }
    }
}
