/*
 * Runs IniFile against a small Fallout4.ini written to a fresh temp folder. The tests check
 * case-insensitive reads with defaults, in-place writes that keep comments, blank lines and order,
 * and deletion limited to one section. xUnit builds a new instance for each test, so each test
 * gets its own folder, and Dispose deletes it.
 */
using System;
using System.IO;
using Ini;
using Xunit;

namespace TorvoLix.Tests
{
    public class IniFileTests : IDisposable
    {
        /// <summary>
        /// The N format gives the Guid as 32 hex digits without dashes, so each instance's folder
        /// name is unique.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "TorvoLixIni" + Guid.NewGuid().ToString("N"));
        private readonly string path;

        public IniFileTests()
        {
            Directory.CreateDirectory(folder);
            path = Path.Combine(folder, "Fallout4.ini");
            // The spaces around the equals sign and after 90 check that reads trim them; the blank
            // line checks that writes keep it.
            File.WriteAllLines(path, new[] { "; tuned by hand", "[Display]", "fDefaultWorldFOV = 90 ", "iPresentInterval=1", "", "[General]", "uGridsToLoad=5" });
        }

        public void Dispose() => Directory.Delete(folder, true);

        [Fact]
        public void GetString_MatchesIgnoringCase_AndFallsBackToTheDefault()
        {
            var ini = new IniFile(path);
            Assert.Equal("90", ini.GetString("display", "FDEFAULTWORLDFOV", "70"));
            // A key that exists only in another section does not count, so the default comes back.
            Assert.Equal("70", ini.GetString("General", "fDefaultWorldFOV", "70"));
            Assert.Equal("1", ini.GetString("Archive", "iPresentInterval", "1"));
            // A missing file and a null path both give the default rather than an error.
            Assert.Equal("5", new IniFile(Path.Combine(folder, "missing.ini")).GetString("General", "uGridsToLoad", "5"));
            Assert.Equal("5", new IniFile(null).GetString("General", "uGridsToLoad", "5"));
        }

        [Fact]
        public void WriteValue_ReplacesInPlace_AddsKeysAndSections_AndKeepsOtherLines()
        {
            var ini = new IniFile(path);
            ini.WriteValue("Display", "fDefaultWorldFOV", "90", "100");
            ini.WriteValue("Display", "bBorderless", null, "1");
            ini.WriteValue("Archive", "sResourceIndexFileList", null, "a.ba2, b.ba2");
            // The replaced line loses its spaces, the new key goes after the section's last key
            // and before the blank line, and the new section goes at the end of the file.
            Assert.Equal(new[] { "; tuned by hand", "[Display]", "fDefaultWorldFOV=100", "iPresentInterval=1", "bBorderless=1", "", "[General]", "uGridsToLoad=5", "[Archive]", "sResourceIndexFileList=a.ba2, b.ba2" }, File.ReadAllLines(path));

            var created = new IniFile(Path.Combine(folder, "new.ini"));
            created.WriteValue("Display", "iPresentInterval", null, "0");
            // A file that did not exist is created with the section header, then the key.
            Assert.Equal(new[] { "[Display]", "iPresentInterval=0" }, File.ReadAllLines(created.Path));
        }

        [Fact]
        public void DeleteValue_RemovesOnlyThatKeysLine()
        {
            var ini = new IniFile(path);
            // The key is in Display, so deleting it under General changes nothing.
            ini.DeleteValue("General", "iPresentInterval");
            ini.DeleteValue("Display", "iPresentInterval");
            // The fDefaultWorldFOV line, which was not touched, keeps its original spacing.
            Assert.Equal(new[] { "; tuned by hand", "[Display]", "fDefaultWorldFOV = 90 ", "", "[General]", "uGridsToLoad=5" }, File.ReadAllLines(path));
        }
    }
}
