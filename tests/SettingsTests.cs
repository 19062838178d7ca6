/*
 * Exercises Updater's ini handling on a settings.ini in a fresh temp directory, written before
 * each test with a [General] header, two key=value lines and a blank line, and deleted with the
 * directory afterwards. The reading tests check environment-variable expansion and the empty or
 * null results. The writing tests check that files are saved as [General] followed by key=value
 * lines, and that set, add and remove return false and leave the file untouched when the key does
 * not fit.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UpdaterLib;
using Xunit;

namespace Tests
{
    public class SettingsTests : IDisposable
    {
        private readonly Updater _updater = new Updater();
        private readonly string _dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        private readonly string _file;

        public SettingsTests()
        {
            Directory.CreateDirectory(_dir);
            _file = Path.Combine(_dir, "settings.ini");
            File.WriteAllLines(_file, new[] { "[General]", "ApplicationVersion=1.2", "URL=http://host/a?b=c", "" });
        }

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        [Fact]
        public void LoadSettingsFileReadsGeneralLinesThroughEnvironmentVariables()
        {
            // The variable is set here so that the %UPDATERLIB_TESTS% path expands to this test's
            // own directory.
            Environment.SetEnvironmentVariable("UPDATERLIB_TESTS", _dir);

            var settings = _updater.LoadSettingsFile(Path.Combine("%UPDATERLIB_TESTS%", "settings.ini"));

            // Only the two key=value lines come back; the [General] header and the trailing blank
            // line give no entries.
            Assert.Equal(new Dictionary<string, string> { ["ApplicationVersion"] = "1.2", ["URL"] = "http://host/a?b=c" }, settings);
            Assert.Equal("1.2", _updater.GetValueFromKey("ApplicationVersion", _file));
        }

        [Fact]
        public void ReadingGivesEmptyOrNullWhenNothingCanBeRead()
        {
            Assert.Empty(_updater.LoadSettingsFile(Path.Combine(_dir, "missing.ini")));
            Assert.Equal(string.Empty, _updater.GetValueFromKey("Absent", _file));
            // An empty key gives null while an absent key gives an empty string, and an empty path
            // also gives null.
            Assert.Null(_updater.GetValueFromKey("", _file));
            Assert.Null(_updater.GetValueFromKey("URL", ""));
        }

        [Fact]
        public void SettingsAreSavedSetAddedAndRemoved()
        {
            Assert.True(_updater.SaveSettingsFile(new Dictionary<string, string> { ["A"] = "1" }, _file));
            // Saving replaces the whole file, so the lines written by the constructor are gone.
            Assert.Equal(new[] { "[General]", "A=1" }, File.ReadAllLines(_file));

            Assert.True(_updater.SetValueInSettings("A", "2", _file));
            Assert.True(_updater.AddKeyValueToSettings("B", "3", _file));
            Assert.Equal(new[] { "[General]", "A=2", "B=3" }, File.ReadAllLines(_file));

            Assert.True(_updater.RemoveKeyFromSettings("A", _file));
            Assert.Equal(new[] { "[General]", "B=3" }, File.ReadAllLines(_file));

            File.AppendAllLines(_file, new[] { "no equals sign", "B=4" });
            Assert.True(_updater.AddKeyValueToSettings("C", "5", _file));
            // The appended line without '=' and the second B are both dropped by this rewrite, and
            // the first B=3 is kept.
            Assert.Equal(new[] { "[General]", "B=3", "C=5" }, File.ReadAllLines(_file));
        }

        [Fact]
        public void ChangesThatDoNotFitTheKeysWriteNothing()
        {
            var before = File.ReadAllText(_file);

            Assert.False(_updater.SetValueInSettings("Absent", "x", _file));
            Assert.False(_updater.RemoveKeyFromSettings("Absent", _file));
            // Add refuses a key already present, while set and remove refuse a key that is absent.
            Assert.False(_updater.AddKeyValueToSettings("URL", "x", _file));

            Assert.Equal(before, File.ReadAllText(_file));
        }
    }
}
