/*
 * Exercises Updater's registry lookups against the vendor key under HKLM, which is the WOW6432Node
 * path when Is64Bit is true. Each test builds product subkeys with AddProduct, and Dispose deletes
 * the whole vendor tree and the temp ini file, so later tests find nothing left by earlier ones.
 * The tests expect missing keys or values to give false or an empty string, value matches to be
 * case-sensitive, and GetUpdatersFromRegistry to yield one entry per product subkey.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using UpdaterLib;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Run by the RunTests target in a registry of their own, where the vendor key starts missing
    /// </summary>
    public class RegistryTests : IDisposable
    {
        private readonly Updater _updater = new Updater();
        private readonly string _vendor;
        /// <summary>
        /// GetTempFileName creates an empty file; tests that need an ini overwrite it, and Dispose
        /// removes it.
        /// </summary>
        private readonly string _ini = Path.GetTempFileName();

        public RegistryTests()
        {
            // The path follows Is64Bit so the fixture writes where Updater reads, and the trailing
            // backslash lets product names be appended directly.
            _vendor = _updater.Is64Bit ? @"SOFTWARE\WOW6432Node\Payment Processing Partners\"
                                       : @"SOFTWARE\Payment Processing Partners\";
        }

        public void Dispose()
        {
            // Passing false stops the call from throwing when a test added no product and the
            // vendor key was never created.
            Registry.LocalMachine.DeleteSubKeyTree(_vendor, false);
            File.Delete(_ini);
        }

        private void AddProduct(string name, string updater, string ini)
        {
            var key = Registry.LocalMachine.CreateSubKey(_vendor + name);
            key.SetValue("Updater", updater);
            // Leaving INI unset is how the product without an ini file is built.
            if (ini != null)
                key.SetValue("INI", ini);
        }

        [Fact]
        public void RegistryLookUpsReadTheKeyAndItsValues()
        {
            AddProduct("alpha", "/opt/alpha/updater.exe", null);

            Assert.True(_updater.CheckForRegistryKey(_vendor + "alpha"));
            Assert.Equal("/opt/alpha/updater.exe", _updater.GetUpdatePath(_vendor + "alpha"));
            Assert.True(_updater.CheckRegistryKeyValue(_vendor + "alpha", "Updater", "/opt/alpha/updater.exe"));
        }

        [Fact]
        public void RegistryLookUpsOfMissingKeysValuesOrOtherValues()
        {
            Registry.LocalMachine.CreateSubKey(_vendor + "novalues");

            Assert.False(_updater.CheckForRegistryKey(_vendor + "missing"));
            Assert.Equal(string.Empty, _updater.GetUpdatePath(_vendor + "missing"));
            // A key that exists but has no Updater value gives an empty path, just as a missing
            // key does.
            Assert.Equal(string.Empty, _updater.GetUpdatePath(_vendor + "novalues"));
            Assert.False(_updater.CheckRegistryKeyValue(_vendor + "missing", "Updater", "x"));
            Assert.False(_updater.CheckRegistryKeyValue(_vendor + "novalues", "Updater", "x"));

            AddProduct("alpha", "/opt/alpha/updater.exe", null);
            // Only the letter case differs here, so the false result shows the value comparison is
            // case-sensitive.
            Assert.False(_updater.CheckRegistryKeyValue(_vendor + "alpha", "Updater", "/opt/ALPHA/updater.exe"));
        }

        [Fact]
        public void GetUpdatersFromRegistryGivesOneUpdaterEachProduct()
        {
            // With the vendor key still absent, the lookup is expected to yield an empty sequence
            // rather than throw.
            Assert.Empty(_updater.GetUpdatersFromRegistry());

            // CurrentVersion is expected from ApplicationVersion, 2.1.0, and Version from the URL
            // segment before Updates.txt, 2.2.0.
            File.WriteAllLines(_ini, new[] { "[General]", "ApplicationVersion=2.1.0", "URL=https://host/alpha/2.2.0/Updates.txt" });
            AddProduct("Alpha", "/opt/alpha/updater.exe", _ini);

            var updater = Assert.Single(_updater.GetUpdatersFromRegistry());
            // The subkey was created as "Alpha", yet the name is expected lower-cased.
            Assert.Equal("alpha", updater.Name);
            Assert.Equal("/opt/alpha/updater.exe", updater.Path);
            Assert.Equal("2.1.0", updater.CurrentVersion);
            Assert.Equal("2.2.0", updater.Version);
        }

        [Fact]
        public void ProductsWithNoIniOrNoUpdatesUrlKeepTheirNameAndPath()
        {
            // This URL has no Updates.txt file name, and nourl is then expected to get a
            // CurrentVersion but a null Version, while noini, with no ini at all, gets empty
            // strings for both.
            File.WriteAllLines(_ini, new[] { "[General]", "ApplicationVersion=2.1.0", "URL=https://host/alpha/2.2.0/" });
            AddProduct("noini", "/opt/noini/updater.exe", null);
            AddProduct("nourl", "/opt/nourl/updater.exe", _ini);

            var updaters = _updater.GetUpdatersFromRegistry();

            var noIni = updaters.Single(u => u.Name == "noini");
            Assert.Equal("/opt/noini/updater.exe", noIni.Path);
            Assert.Equal(string.Empty, noIni.CurrentVersion);
            Assert.Equal(string.Empty, noIni.Version);
            var noUrl = updaters.Single(u => u.Name == "nourl");
            Assert.Equal("2.1.0", noUrl.CurrentVersion);
            Assert.Null(noUrl.Version);
        }
    }
}
