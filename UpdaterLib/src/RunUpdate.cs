using System;
using System.Linq;

namespace UpdaterLib
{
    /// <summary>
    /// Class for a software that can receive updates
    /// </summary>
    public class RunUpdate
    {
        /// <summary>
        /// Name of the software
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// File path of the software
        /// </summary>
        public string Path { get; set; }

        /// <summary>
        /// Current version from the software's settings file
        /// </summary>
        public string CurrentVersion { get; set; }

        /// <summary>
        /// Version taken from the update URL in the settings file
        /// </summary>
        public string Version { get; set; }

        /// <summary>
        /// Registry key name of the software
        /// </summary>
        public string SoftwareKey { get; set; }
    }
}
