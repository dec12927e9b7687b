/*
 * Reads the shipped game definition files the way the program reads them. It checks that they
 * load, list only the known ini files, build items without errors, and hold the archive keys and
 * descriptions the program needs. The GameData collection is shared with RequestsTests, so xUnit
 * does not run the two in parallel while that class rewrites Descriptions.json.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using TorvoLix.Models;
using Xunit;

namespace TorvoLix.Tests
{
    [Collection("GameData")]
    public class GameDataTests
    {
        private static List<IniDefinition> ReadDefinitions(string json)
        {
            // The path is relative to the working directory, so the GameData folder has to sit
            // where the tests run.
            using (var reader = File.OpenRead(@"GameData\" + json))
                return JsonSerializer.Deserialize<List<IniDefinition>>(reader);
        }

        [Theory]
        [InlineData("Fallout4.json", "Fallout4.ini", "Fallout4Prefs.ini")]
        [InlineData("Starfield.json", "StarfieldCustom.ini", "StarfieldPrefs.ini")]
        public void Definitions_ReadAsTheGridReadsThem(string json, string mainIni, string prefsIni)
        {
            var definitions = ReadDefinitions(json);
            Assert.NotEmpty(definitions);
            foreach (var definition in definitions)
            {
                // Preset.ini stands for whichever preset file is chosen, so it is allowed beside
                // the two real files.
                Assert.All(definition.Files, file => Assert.Contains(file, new[] { mainIni, prefsIni, "Preset.ini" }));
                // An empty ini dictionary keeps values on disk out of the check.
                var item = new ItemInfo(definition, new Dictionary<string, List<Ini.IniFile>>(), "Ultra.ini");
                Assert.Empty(item.Error);
            }
        }

        [Fact]
        public void Fallout4_HoldsTheArchiveListsTheEditorWrites()
        {
            var definitions = ReadDefinitions("Fallout4.json");
            // Names are compared with ==, so case must match exactly, including the capital S of
            // SResourceArchiveList2.
            foreach (var name in new[] { "sResourceIndexFileList", "sResourceArchive2List", "SResourceArchiveList2" })
                Assert.Contains(definitions, x => x.Name == name && x.Section == "Archive");
        }

        [Fact]
        public void Descriptions_ReadAsADictionary()
        {
            var descriptions = JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(@"GameData\Descriptions.json"));
            Assert.Contains("uGridsToLoad", descriptions.Keys);
        }
    }
}
