/*
 * Checks the update server for a newer game definition and newer descriptions, and downloads them
 * into GameData. UpdateAvailable fetches the server manifest, reads the installed one and compares
 * versions for one game. The caller then downloads whatever is newer and stores the server
 * manifest locally through UpdateManifest.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using TorvoLix.Models;
using TorvoLix.Properties;

namespace TorvoLix.Requests
{
    /// <summary>
    /// Compares the update server's manifest with the installed one and downloads newer
    /// definitions and descriptions into GameData.
    /// </summary>
    public static class UpdateChecker
    {
        /// <summary>
        /// The path is relative, so it resolves against the process's current directory.
        /// </summary>
        private const string LocalManifestPath = @"GameData\Manifest.json";
        private static readonly HttpClient client = new HttpClient();

        /// <summary>
        /// Joins a file name to the UpdateServerUrl setting, which is read on every call.
        /// </summary>
        private static Uri ServerFile(string name) => new Uri(new Uri(Settings.Default.UpdateServerUrl), name);

        public static async Task<UpdateInfo> UpdateAvailable(GameInfo game)
        {
            // GetStringAsync throws on a failed status or connection. Nothing here catches it, so
            // the exception reaches the caller.
            var server = JsonSerializer.Deserialize<Manifest>(await client.GetStringAsync(ServerFile("manifest.json")));
            // Without a local manifest every installed version counts as 0, so any server version
            // above 0 is offered.
            var local = File.Exists(LocalManifestPath) ? JsonSerializer.Deserialize<Manifest>(File.ReadAllText(LocalManifestPath)) : new Manifest();
            bool enabled = Settings.Default.ManifestUpdates;
            // TryGetValue leaves 0 when the key is missing. For example, server 4 with no local
            // entry gives 4 > 0, which reports an update.
            server.DefinitionVersions.TryGetValue(game.Json, out int serverDefinition);
            local.DefinitionVersions.TryGetValue(game.Json, out int localDefinition);
            return new UpdateInfo
            {
                ServerManifest = server,
                LocalManifest = local,
                DescriptionAvailable = enabled && server.DescriptionsVersion > local.DescriptionsVersion,
                DefinitionAvailable = enabled && serverDefinition > localDefinition
            };
        }

        public static Task<bool> UpdateDescriptions() => Download("Descriptions.json", @"GameData\Descriptions.json");

        /// <summary>
        /// json is the file name on the server, and relativePath is where the file is written
        /// locally.
        /// </summary>
        public static Task<bool> UpdateGameDefinition(string relativePath, string json) => Download(json, relativePath);

        /// <summary>
        /// Overwrites the local manifest. If it is written before the downloads succeed, the
        /// missing versions would no longer be offered.
        /// </summary>
        public static void UpdateManifest(Manifest manifest)
        {
            File.WriteAllText(LocalManifestPath, JsonSerializer.Serialize(manifest));
        }

        /// <summary>
        /// The old file stays when the server does not send the new one.
        /// </summary>
        private static async Task<bool> Download(string name, string relativePath)
        {
            try
            {
                using (var response = await client.GetAsync(ServerFile(name)))
                {
                    if (!response.IsSuccessStatusCode)
                    {
                        log.W($"Downloading {name} failed: {(int)response.StatusCode} {response.ReasonPhrase}");
                        return false;
                    }
                    // The whole body is read before anything is written. If the folder is missing,
                    // the write throws, which is logged and returns false.
                    File.WriteAllBytes(relativePath, await response.Content.ReadAsByteArrayAsync());
                    return true;
                }
            }
            catch (Exception ex)
            {
                log.W($"Downloading {name} failed: {ex.Message}");
                return false;
            }
        }
    }
}
