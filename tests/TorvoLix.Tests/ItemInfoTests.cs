/*
 * Builds ItemInfo objects from one-setting definitions against three Starfield ini files in a temp
 * folder. The tests check which file the current value is read from, how the preset placeholder
 * resolves, and how text saved for a number setting is reported. Build fixes the section to
 * Display and the chosen preset to Medium.ini, so a Preset.ini entry in a definition maps to the
 * Medium.ini key, which points at Starfield.ini.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Ini;
using TorvoLix.Models;
using Xunit;

namespace TorvoLix.Tests
{
    public class ItemInfoTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "TorvoLixItem" + Guid.NewGuid().ToString("N"));
        private readonly Dictionary<string, List<IniFile>> iniFiles;

        public ItemInfoTests()
        {
            Directory.CreateDirectory(folder);
            // fDefault1stPersonFOV here equals the default, and iPresentInterval holds text for
            // the error test.
            File.WriteAllLines(Path.Combine(folder, "StarfieldCustom.ini"), new[] { "[Display]", "fDefault1stPersonFOV=1.0", "iPresentInterval=fast" });
            File.WriteAllLines(Path.Combine(folder, "StarfieldPrefs.ini"), new[] { "[Display]", "fDefault1stPersonFOV=85.5" });
            File.WriteAllLines(Path.Combine(folder, "Starfield.ini"), new[] { "[Display]", "fRenderResolutionScaleFactor=0.5" });
            // Keyed as CreateIniDictionary keys them: MainINI, PrefsINI and the chosen preset.
            iniFiles = new Dictionary<string, List<IniFile>>
            {
                ["StarfieldCustom.ini"] = new List<IniFile> { new IniFile(Path.Combine(folder, "StarfieldCustom.ini")) },
                ["StarfieldPrefs.ini"] = new List<IniFile> { new IniFile(Path.Combine(folder, "StarfieldPrefs.ini")) },
                ["Medium.ini"] = new List<IniFile> { new IniFile(Path.Combine(folder, "Starfield.ini")) },
            };
        }

        public void Dispose() => Directory.Delete(folder, true);

        private ItemInfo Build(string name, object defaultValue, params string[] files)
        {
            var definition = new IniDefinition { Name = name, Section = "Display", DefaultValue = defaultValue, Files = new List<string>(files) };
            return new ItemInfo(definition, iniFiles, "Medium.ini");
        }

        [Fact]
        public void CurrentValue_ComesFromTheSecondFile_WhenTheFirstHoldsTheDefault()
        {
            var item = Build("fDefault1stPersonFOV", "1.0", "StarfieldCustom.ini", "StarfieldPrefs.ini");
            // The default "1.0" comes back as "1", so it is read as a number and written without a
            // trailing zero.
            Assert.Equal("1", item.DefaultValue);
            Assert.Equal(85.5, item.CurrentValueF);
            // Both listed files are kept, not only the one that supplied the value.
            Assert.Equal(2, item.Files.Count);
            Assert.Empty(item.Error);
        }

        [Fact]
        public void PresetPlaceholder_ReadsThePresetFile()
        {
            // The default 0.75 differs from the 0.5 in the file, so reading 0.5 proves the value
            // came from disk.
            var item = Build("fRenderResolutionScaleFactor", 0.75, "Preset.ini");
            Assert.True(item.IsPreset);
            Assert.Equal(0.5, item.CurrentValueF);
            // The placeholder resolved to the real path behind the Medium.ini key.
            Assert.Equal(Path.Combine(folder, "Starfield.ini"), Assert.Single(item.Files).Path);
        }

        [Fact]
        public void NumberSavedAsText_IsReported()
        {
            var item = Build("iPresentInterval", 1, "StarfieldCustom.ini");
            // The default 1 makes the setting numeric, so the text fast read from the Custom file
            // produces exactly this message.
            Assert.Equal("iPresentInterval is a number but saved as fast", Assert.Single(item.Error));
        }
    }
}
